// Stand-in for the Unity engine (UnityEngine.Shader, ShaderVariantCollection): property ids and global values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();
		static readonly HashSet<string> _keywords = new HashSet<string>();

		/// <summary>
		/// Returns a new Shader for any name, even an unknown one, where Unity returns null for a
		/// shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		public static int PropertyToID(string name)
		{
			if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
			return id;
		}

		public static void EnableKeyword(string keyword) { _keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
		public static void SetGlobalFloat(string name, float value) { _globals[PropertyToID(name)] = value; }
		public static void SetGlobalFloat(int nameID, float value) { _globals[nameID] = value; }
		public static void SetGlobalColor(string name, Color value) { _globals[PropertyToID(name)] = value; }
		public static void SetGlobalColor(int nameID, Color value) { _globals[nameID] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { _globals[PropertyToID(name)] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { _globals[nameID] = value; }
		public static float GetGlobalFloat(string name) { return _globals.TryGetValue(PropertyToID(name), out object v) && v is float f ? f : 0f; }
		public static Color GetGlobalColor(string name) { return _globals.TryGetValue(PropertyToID(name), out object v) && v is Color c ? c : default(Color); }
	}

	public sealed class ShaderVariantCollection : Object
	{
		public bool isWarmedUp { get; private set; }
		public int shaderCount { get { return 0; } }
		public int variantCount { get { return 0; } }
		public void WarmUp() { isWarmedUp = true; }
	}
}
