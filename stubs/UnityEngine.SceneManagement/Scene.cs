// Stand-in for the Unity engine (UnityEngine.SceneManagement.Scene): a handle on a placeholder scene loaded by SceneManager.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly Engine.SceneData _data;

		internal Scene(Engine.SceneData data) { _data = data; }

		internal Engine.SceneData data { get { return _data; } }

		public string name { get { return _data?.name; } }
		public string path { get { return _data == null ? null : "Assets/Scenes/" + _data.name + ".unity"; } }
		public int handle { get { return _data == null ? 0 : _data.handle; } }
		/// <summary>
		/// Always -1, the value Unity gives for a scene that is not in the build settings; no scene
		/// has an index here.
		/// </summary>
		public int buildIndex { get { return -1; } }
		public bool isLoaded { get { return _data != null && _data.loaded; } }
		public bool isDirty { get { return false; } }
		public int rootCount { get { return _data == null ? 0 : Engine.rootObjects(_data).Count; } }

		public bool IsValid() { return _data != null && (_data.loaded || _data == Engine.dontDestroyScene); }

		public GameObject[] GetRootGameObjects() { return _data == null ? new GameObject[0] : Engine.rootObjects(_data).ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

		public static bool operator ==(Scene a, Scene b) { return a._data == b._data; }
		public static bool operator !=(Scene a, Scene b) { return a._data != b._data; }
		public override bool Equals(object other) { return other is Scene s && s._data == _data; }
		public override int GetHashCode() { return handle; }
		public override string ToString() { return name ?? "(invalid scene)"; }
	}
}
