// Stand-in for the Unity engine (UnityEngine.GameObject): no rendering, only what the game's code calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _placeholder;   // stands for a prefab or a scene object that is not there: missing components are added when asked for
		internal int _fillDepth;      // how deep in a placeholder's filled references this object sits
		internal bool _asset;         // a loaded prefab: not in a scene, no life cycle
		internal Engine.SceneData _scene;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			_components.Add(transform);
			Engine.register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get; internal set; }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool isStatic { get; set; }
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(_scene); } }

		public void SetActive(bool value) { Engine.setActive(this, value); }
		/// <summary>
		/// Only compares strings, unlike Unity, which also reports an error when the tag is not
		/// defined.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return Engine.addComponent(this, componentType); }

		// ---- GetComponent family: the placeholder object adds a concrete component that it is asked for and lacks.
		internal Component findComponent(Type type)
		{
			foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		internal bool canAutoAdd(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(Transform)
				&& !isTweenHolder(type) && type.Name != "NotificationWidget" && !(isWindow(type) && _components.Exists(c => c is MonoBehaviour && !c._destroyed));
		}

		// a prefab is made for one script, its first (a list's row for its item, a window for its window): a window or screen of
		// another class (the game's GUIDialog and GUIScreen kinds) is not on it
		static bool isWindow(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (t.Name == "GUIDialog" || t.Name == "GUIScreen") return true;
			return false;
		}

		// the game's tween logic (GUIAnimation's BaseAnimationComponent kinds) lives on holders it makes itself, never in a prefab;
		// so does a notification widget (Notifiable makes it from its own prefab)
		static bool isTweenHolder(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (t.Name == "BaseAnimationComponent" || t.Name == "iTween") return true;
			return false;
		}

		public Component GetComponent(Type type)
		{
			Component c = findComponent(type);
			// Unlike Unity, which returns null for a missing component, a placeholder adds the
			// component it was asked for when canAutoAdd allows it.
			if (c == null && _placeholder && canAutoAdd(type)) c = AddComponent(type);
			// as on a real prefab, a script of a placeholder instance has had its Awake since the instance was made, active or not now
			if (c is MonoBehaviour mb && !mb._awoken && _placeholder && !_asset && _fillDepth < Placeholders.MaxDepth && (Placeholders._waiting == null || !Placeholders._waiting.Contains(c))) Engine.awake(mb);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { foreach (Component c in _components) if (!c._destroyed && c.GetType().Name == type) return c; return null; }
		/// <summary>
		/// Never adds a component, even on a placeholder, so it can give false where GetComponent
		/// of the same type returns one.
		/// </summary>
		public bool TryGetComponent<T>(out T component) { component = (T)(object)findComponent(typeof(T)); return component != null; }

		public Component[] GetComponents(Type type) { return _components.FindAll(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { List<T> r = new List<T>(); GetComponents(r); return r.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in _components.ToArray()) if (!c._destroyed && c is T t) results.Add(t); }

		internal IEnumerable<GameObject> selfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in transform._children.ToArray())
				foreach (GameObject go in child.gameObject.selfAndDescendants(includeInactive)) yield return go;
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject go in selfAndDescendants(includeInactive))
			{
				Component c = go.findComponent(type);
				if (c != null) return c;
			}
			if (_placeholder && canAutoAdd(type)) return AddComponent(type);
			return null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			foreach (GameObject go in selfAndDescendants(includeInactive)) r.AddRange(go.GetComponents(type));
			return r.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> r = new List<T>(); GetComponentsInChildren(includeInactive, r); return r.ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			foreach (GameObject go in selfAndDescendants(includeInactive))
				foreach (Component c in go._components.ToArray()) if (!c._destroyed && c is T t) results.Add(t);
		}

		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.findComponent(type);
				if (c != null) return c;
			}
			if (_placeholder && canAutoAdd(type)) return AddComponent(type);
			return null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> r = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject._components) if (!c._destroyed && c is T x) r.Add(x);
			return r.ToArray();
		}

		// ---- messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour mb && !c._destroyed) received |= Engine.sendMessage(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored and no error is ever logged, unlike Unity, which
			// reports a missing receiver when it is required.
			foreach (GameObject go in selfAndDescendants(false)) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		// ---- finding
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.liveObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!rooted || t.parent == null)) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { GameObject[] all = FindGameObjectsWithTag(tag); return all.Length > 0 ? all[0] : null; }
		/// <summary>
		/// An undefined tag gives an empty array here, unlike Unity, which throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.liveObjects().FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray(); }
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
