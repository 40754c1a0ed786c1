// Stand-in for the Unity engine: the host control API (start, frames, pause, quit) and the object registry and life cycle behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// ---------------------------------------------------------------- host API

		// Resets the engine, then calls every static [RuntimeInitializeOnLoadMethod] method of the assemblies (BeforeSceneLoad ones first).
		public static void start(params Assembly[] assemblies)
		{
			reset();
			List<MethodInfo> before = new List<MethodInfo>(), after = new List<MethodInfo>();
			foreach (Assembly assembly in assemblies)
				foreach (Type type in loadableTypes(assembly))
					foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
						(a.loadType == RuntimeInitializeLoadType.AfterSceneLoad ? after : before).Add(m);
					}
			foreach (MethodInfo m in before) callStatic(m);
			// Here no scene is loaded between the two groups, while Unity loads the first scene
			// after the BeforeSceneLoad methods and before the AfterSceneLoad ones; any load type
			// other than AfterSceneLoad joins the first group.
			foreach (MethodInfo m in after) callStatic(m);
		}

		// One frame: Time moves, pending Starts, Update, coroutines resumed after Update, LateUpdate, end-of-frame coroutines, destruction.
		public static void frame(float deltaTime = 1f / 30f)
		{
			Time.advance(deltaTime);
			runPending();
			runStarts();
			// FixedUpdate runs exactly once per frame here, whatever deltaTime is, while Unity
			// runs it zero or more times per frame on its fixed timestep, for example twice in a
			// 1/25 s frame with the default 0.02 s step.
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (canRun(mb) && mb._started) call(mb, "FixedUpdate");
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (canRun(mb) && mb._started) call(mb, "Update");
			runInvokes();
			stepCoroutines(false);
			foreach (MonoBehaviour mb in _behaviours.ToArray()) if (canRun(mb) && mb._started) call(mb, "LateUpdate");
			stepCoroutines(true);
			Input._pressed = KeyCode.None;
			runDestroyQueue();
			_behaviours.RemoveAll(b => b._destroyed);
			_objects.RemoveAll(o => o._destroyed);
			_coroutines.RemoveAll(c => c._done);
		}

		public static bool runUntil(Func<bool> condition, int maxFrames = 1000, float deltaTime = 1f / 30f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				frame(deltaTime);
			}
			return condition();
		}

		public static bool quitRequested { get; private set; }

		// The key is down during the next frame (the device's back key is Escape).
		public static void pressKey(KeyCode key)
		{
			Input._pressed = key;
		}

		// The application goes to the background (true) or comes back (false).
		public static void pause(bool paused)
		{
			foreach (MonoBehaviour mb in liveBehaviours()) sendMessage(mb, "OnApplicationPause", paused);
			foreach (MonoBehaviour mb in liveBehaviours()) sendMessage(mb, "OnApplicationFocus", !paused);
		}

		// Destroys every object, clears the scenes, timers, coroutines and engine event handlers (SceneManager's and
		// Application's), and sets Time back to 0. PlayerPrefs keep their values.
		public static void reset()
		{
			foreach (GameObject go in _objects.ToArray()) if (go.transform._parent == null) destroyNow(go);
			foreach (GameObject go in _objects.ToArray()) go._destroyed = true;
			_objects.Clear();
			_behaviours.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_toDestroy.Clear();
			_pending.Clear();
			_scenes.Clear();
			_activeScene = null;
			_dontDestroyScene = new SceneData("DontDestroyOnLoad", -1);
			SceneManagement.SceneManager.clearHandlers();
			Application.clearHandlers();
			Resources.clearCache();
			Time.reset();
			quitRequested = false;
			_activeScene = addScene("Main");
		}

		// The root of the game tree, whose Resources folders Resources.Load reads: by default the folder holding Assembly-CSharp.csproj
		// found by walking up from the program's folder.
		public static string gameTree
		{
			get
			{
				if (_gameTree == null)
				{
					for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
						if (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj"))) { _gameTree = d.FullName; break; }
					if (_gameTree == null) _gameTree = AppContext.BaseDirectory;
				}
				return _gameTree;
			}
			set { _gameTree = value; Resources.clearCache(); }
		}

		static string _gameTree;

		// ---------------------------------------------------------------- registry

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();

		internal static void register(GameObject go)
		{
			_objects.Add(go);
			go._scene = _registerScene ?? activeScene;
		}

		// Live scene objects (not destroyed, not loaded prefabs).
		internal static List<GameObject> liveObjects() { return _objects.FindAll(go => !go._destroyed && !go._asset); }

		internal static List<Object> findObjects(Type type, bool includeInactiveAndAssets)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject go in _objects.ToArray())
			{
				if (go._destroyed || (!includeInactiveAndAssets && (go._asset || !go.activeInHierarchy))) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				else foreach (Component c in go._components) if (!c._destroyed && type.IsInstanceOfType(c)) r.Add(c);
			}
			return r;
		}

		static IEnumerable<MonoBehaviour> liveBehaviours()
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._destroyed && mb._awoken && mb.gameObject.activeInHierarchy) yield return mb;
		}

		static bool canRun(MonoBehaviour mb) { return !mb._destroyed && mb._enabled && mb._awoken && !mb.gameObject._asset && mb.gameObject.activeInHierarchy; }

		// ---------------------------------------------------------------- components and life cycle

		internal static Component addComponent(GameObject go, Type type)
		{
			if (type == null) throw new ArgumentNullException("componentType");
			if (!typeof(Component).IsAssignableFrom(type)) throw new ArgumentException(type + " is not a Component");
			if (type == typeof(Transform)) return go.transform;
			if (type == typeof(RectTransform)) { toRectTransform(go); return go.transform; }
			if (type.IsAbstract || type.ContainsGenericParameters) { Debug.LogError("AddComponent: cannot add abstract type " + type); return null; }
			foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (required != null && go.findComponent(required) == null && !required.IsAbstract) addComponent(go, required);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = go;
			go._components.Add(c);
			bool waits = go._placeholder && Placeholders._waiting != null;
			if (waits) Placeholders._waiting.Add(c);
			else if (go._placeholder) Placeholders.fill(c);
			if (c is MonoBehaviour mb && !go._asset)
			{
				_behaviours.Add(mb);
				if (go.activeInHierarchy && !waits) awake(mb);
			}
			return c;
		}

		// A new copy made by Instantiate: its behaviours join the frame loop, the active ones get Awake and OnEnable.
		internal static void startLife(GameObject root)
		{
			if (root._asset) return;
			List<GameObject> all = new List<GameObject>(root.selfAndDescendants(true));
			foreach (GameObject go in all)
				foreach (Component c in go._components) if (c is MonoBehaviour mb) _behaviours.Add(mb);
			foreach (GameObject go in all)
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour mb && !mb._destroyed && go.activeInHierarchy) awake(mb);
		}

		internal static void toRectTransform(GameObject go)
		{
			Transform old = go.transform;
			if (old is RectTransform) return;
			RectTransform rt = new RectTransform();
			rt.gameObject = go;
			rt._parent = old._parent;
			rt._children.AddRange(old._children);
			foreach (Transform c in rt._children) c._parent = rt;
			rt._localPosition = old._localPosition;
			rt._localRotation = old._localRotation;
			rt._localScale = old._localScale;
			if (old._parent != null) old._parent._children[indexOf(old._parent._children, old)] = rt;
			go._components[indexOf(go._components, old)] = rt;
			go.transform = rt;
			old._destroyed = true;
		}

		internal static void awake(MonoBehaviour mb)
		{
			if (mb._awoken || mb._destroyed) return;
			mb._awoken = true;
			call(mb, "Awake");
			if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) enable(mb);
		}

		static void enable(MonoBehaviour mb)
		{
			if (mb._onEnableCalled) return;
			mb._onEnableCalled = true;
			call(mb, "OnEnable");
		}

		static void disable(MonoBehaviour mb)
		{
			if (!mb._onEnableCalled) return;
			mb._onEnableCalled = false;
			call(mb, "OnDisable");
		}

		internal static void onEnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || mb._destroyed || mb.gameObject._asset || !mb.gameObject.activeInHierarchy) return;
			if (!mb._enabled) disable(mb);
			else if (!mb._awoken) awake(mb);
			else enable(mb);
		}

		internal static void setActive(GameObject go, bool value)
		{
			if (go._activeSelf == value) return;
			bool was = go.activeInHierarchy;
			go._activeSelf = value;
			if (was != go.activeInHierarchy && !go._asset) activeChanged(go, !was);
		}

		// go's activeInHierarchy became `active`: tell its behaviours and those of the children that follow it.
		static void activeChanged(GameObject go, bool active)
		{
			if (go._destroyed || go.activeInHierarchy != active) return;
			foreach (Component c in go._components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb._destroyed || go.activeInHierarchy != active) continue;
				if (active) { if (!mb._awoken) awake(mb); else if (mb._enabled) enable(mb); }
				else { disable(mb); stopCoroutines(mb, x => true); }
			}
			foreach (Transform child in go.transform._children.ToArray())
				if (child.gameObject._activeSelf) activeChanged(child.gameObject, active);
		}

		internal static void setParent(Transform child, Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, child._parent)) return;
			if (parent != null && parent.IsChildOf(child)) { Debug.LogError("SetParent: the new parent is a child of " + child.name); return; }
			GameObject go = child.gameObject;
			bool was = go.activeInHierarchy;
			Vector3 p = child.position, s = child.lossyScale;
			Quaternion r = child.rotation;
			if (child._parent != null) remove(child._parent._children, child);
			child._parent = parent;
			if (parent != null)
			{
				parent._children.Add(child);
				setScene(go, parent.gameObject._scene, parent.gameObject._asset);
			}
			if (worldPositionStays)
			{
				child.position = p;
				child.rotation = r;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				child.localScale = new Vector3(ps.x == 0 ? s.x : s.x / ps.x, ps.y == 0 ? s.y : s.y / ps.y, ps.z == 0 ? s.z : s.z / ps.z);
			}
			if (was != go.activeInHierarchy && !go._asset) activeChanged(go, !was);
		}

		// By reference: destroyed objects all equal null, so List.Remove/IndexOf could pick the wrong one.
		internal static int indexOf<T>(List<T> list, T item) where T : class { return list.FindIndex(x => ReferenceEquals(x, item)); }
		internal static void remove<T>(List<T> list, T item) where T : class { int i = indexOf(list, item); if (i >= 0) list.RemoveAt(i); }

		static void setScene(GameObject go, SceneData scene, bool asset)
		{
			go._scene = scene;
			go._asset = asset;
			foreach (Transform c in go.transform._children) setScene(c.gameObject, scene, asset);
		}

		internal static int rootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in _objects)
			{
				if (go.transform == t) return i;
				if (!go._destroyed && go.transform._parent == null && go._scene == t.gameObject._scene) i++;
			}
			return 0;
		}

		internal static void moveToScene(GameObject go, SceneData scene)
		{
			setScene(go.transform.root.gameObject, scene, go._asset);
		}

		internal static void dontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go = go.transform.root.gameObject;
			setScene(go, _dontDestroyScene, go._asset);
		}

		// ---------------------------------------------------------------- messages by reflection

		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

		// A method of the behaviour's class (any access, base classes included), the most derived first.
		internal static MethodInfo findMethod(Type type, string name, int parameterCount)
		{
			var key = (type, name, parameterCount);
			if (_methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length == parameterCount) { found = m; break; }
				if (found != null) break;
			}
			_methods[key] = found;
			return found;
		}

		internal static void call(object target, string name)
		{
			MethodInfo m = findMethod(target.GetType(), name, 0);
			if (m != null) invoke(target, m, new object[0]);
		}

		internal static bool sendMessage(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = findMethod(mb.GetType(), name, 1);
			if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
			{
				invoke(mb, m, new[] { value });
				return true;
			}
			m = findMethod(mb.GetType(), name, 0);
			if (m == null) return false;
			invoke(mb, m, new object[0]);
			return true;
		}

		static void invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(target, args);
				// Here a message whose method returns an IEnumerator is started as a coroutine,
				// Awake and Update included; Unity does this only for Start and some event
				// messages, and it logs an error for an Update written as a coroutine.
				if (result is IEnumerator routine && target is MonoBehaviour mb) startCoroutine(mb, routine, m.Name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}

		static void callStatic(MethodInfo m)
		{
			try { m.Invoke(null, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}

		internal static IEnumerable<Type> loadableTypes(Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
		}

		static void runStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<MonoBehaviour> pending = _behaviours.FindAll(mb => !mb._started && canRun(mb));
				if (pending.Count == 0) return;
				foreach (MonoBehaviour mb in pending)
					if (!mb._started && canRun(mb)) { mb._started = true; call(mb, "Start"); }
			}
		}

		internal static void sendToAll(string message)
		{
			foreach (MonoBehaviour mb in liveBehaviours()) call(mb, message);
		}

		internal static void requestQuit()
		{
			if (quitRequested) return;
			quitRequested = true;
			sendToAll("OnApplicationQuit");
		}

		// ---------------------------------------------------------------- destruction

		static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();

		internal static void destroyLater(Object obj, float delay)
		{
			if (!Object.isAlive(obj)) return;
			_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void runDestroyQueue()
		{
			List<KeyValuePair<Object, float>> due = _toDestroy.FindAll(p => p.Value <= Time.time);
			_toDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) destroyNow(p.Key);
		}

		internal static void destroyNow(Object obj)
		{
			if (!Object.isAlive(obj)) return;
			// An Object that is neither a GameObject nor a Component, such as a ScriptableObject,
			// is only marked destroyed at the end of this chain, with no OnDisable or OnDestroy
			// call, while Unity sends both to a ScriptableObject that is destroyed.
			if (obj is GameObject go)
			{
				Transform parent = go.transform._parent;
				destroyTree(go);
				if (parent != null) remove(parent._children, go.transform);
			}
			else if (obj is Transform) Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) disable(mb);
				destroyComponent(c);
			}
			else obj._destroyed = true;
		}

		static void destroyTree(GameObject go)
		{
			foreach (Component c in go._components.ToArray()) if (c is MonoBehaviour mb && !mb._destroyed) disable(mb);
			foreach (Transform child in go.transform._children.ToArray()) if (!child.gameObject._destroyed) destroyTree(child.gameObject);
			// the object's scripts go together: each one's OnDestroy still finds the others on it alive
			Component[] components = go._components.ToArray();
			foreach (Component c in components) if (c is MonoBehaviour mb && !mb._destroyed) end(mb);
			foreach (Component c in components) destroyComponent(c, true);
			go._destroyed = true;
		}

		static void end(MonoBehaviour mb)
		{
			stopCoroutines(mb, x => true);
			cancelInvoke(mb, null);
			if (mb._awoken) call(mb, "OnDestroy");
		}

		static void destroyComponent(Component c, bool ended = false)
		{
			if (c._destroyed) return;
			if (c is MonoBehaviour mb && !ended) end(mb);
			c._destroyed = true;
			if (!(c is Transform)) remove(c.gameObject._components, c);
		}

		// ---------------------------------------------------------------- coroutines

		static readonly List<Coroutine> _coroutines = new List<Coroutine>();

		internal static Coroutine startCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: the routine is null"); return null; }
			if (mb._destroyed || mb.gameObject._asset || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { _owner = mb, _routine = routine, _methodName = methodName };
			c._stack.Push(routine);
			_coroutines.Add(c);
			step(c);
			return c;
		}

		internal static void stopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in _coroutines) if (c._owner == (object)mb && !c._done && which(c)) c._done = true;
		}

		// Runs the coroutine until its next wait.
		static void step(Coroutine c)
		{
			while (!c._done)
			{
				if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { c._done = true; return; }
				IEnumerator top = c._stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c._done = true; return; }
				if (c._done) return;
				if (!moved)
				{
					c._stack.Pop();
					if (c._stack.Count == 0) c._done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c._stack.Push(nested); continue; }
				c._wait = y;
				c._waitFrame = Time.frameCount;
				if (y is WaitForSeconds w) c._waitTime = Time.time + w._seconds;
				return;
			}
		}

		static void stepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in _coroutines.ToArray())
			{
				if (c._done) continue;
				if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { c._done = true; continue; }
				if (ready(c, endOfFrame)) step(c);
			}
			// a coroutine waiting for another that ended in this pass goes on in the same frame
			for (bool progress = !endOfFrame; progress; )
			{
				progress = false;
				foreach (Coroutine c in _coroutines.ToArray())
					if (!c._done && c._wait is Coroutine other && other._done && Time.frameCount > c._waitFrame) { step(c); progress = true; }
			}
		}

		static bool ready(Coroutine c, bool endOfFrame)
		{
			if (c._wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			switch (c._wait)
			{
				case WaitForSeconds _: return Time.frameCount > c._waitFrame && Time.time >= c._waitTime;
				case Coroutine other: return other._done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > c._waitFrame;
			}
		}

		// ---------------------------------------------------------------- Invoke

		sealed class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public float due, repeat;
		}

		static readonly List<Invocation> _invokes = new List<Invocation>();

		internal static void invoke(MonoBehaviour mb, string method, float time, float repeatRate)
		{
			_invokes.Add(new Invocation { target = mb, method = method, due = Time.time + time, repeat = repeatRate });
		}

		internal static void cancelInvoke(MonoBehaviour mb, string method) { _invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }
		internal static bool isInvoking(MonoBehaviour mb, string method) { return _invokes.Exists(i => i.target == (object)mb && (method == null || i.method == method)); }

		static void runInvokes()
		{
			foreach (Invocation i in _invokes.ToArray())
			{
				if (!_invokes.Contains(i)) continue;
				if (i.target._destroyed) { _invokes.Remove(i); continue; }
				if (Time.time < i.due) continue;
				if (i.repeat > 0f) i.due += i.repeat; else _invokes.Remove(i);
				call(i.target, i.method);
			}
		}

		// ---------------------------------------------------------------- work for the next frame (async loads)

		static readonly List<Func<bool>> _pending = new List<Func<bool>>();

		// The work runs at the start of the next frames until it returns true.
		internal static void nextFrame(Func<bool> work) { _pending.Add(work); }

		static void runPending()
		{
			foreach (Func<bool> work in _pending.ToArray())
			{
				bool done;
				try { done = work(); }
				catch (Exception e) { Debug.LogException(e); done = true; }
				if (done) _pending.Remove(work);
			}
		}

		// ---------------------------------------------------------------- scenes

		internal sealed class SceneData
		{
			public readonly string name;
			public readonly int handle;
			public bool loaded = true;
			public SceneData(string name, int handle) { this.name = name; this.handle = handle; }
		}

		static readonly List<SceneData> _scenes = new List<SceneData>();
		static SceneData _activeScene, _dontDestroyScene = new SceneData("DontDestroyOnLoad", -1), _registerScene;
		static int _nextSceneHandle;

		internal static List<SceneData> scenes { get { return _scenes; } }
		internal static SceneData dontDestroyScene { get { return _dontDestroyScene; } }

		internal static SceneData activeScene
		{
			get { if (_activeScene == null || !_activeScene.loaded) _activeScene = _scenes.Count > 0 ? _scenes[0] : addScene("Main"); return _activeScene; }
			set { _activeScene = value; }
		}

		static SceneData addScene(string name)
		{
			SceneData s = new SceneData(name, ++_nextSceneHandle);
			_scenes.Add(s);
			return s;
		}

		internal static List<GameObject> rootObjects(SceneData scene)
		{
			return _objects.FindAll(go => !go._destroyed && go._scene == scene && go.transform._parent == null);
		}

		// Loads a placeholder scene: one root object named after the scene, holding the MonoBehaviour whose class has the scene's name
		// (or, for the few scenes named otherwise, the script that NamedScenes gives).
		internal static SceneData loadScene(string name, bool additive)
		{
			// The scene's objects exist before this returns, whereas Unity's
			// SceneManager.LoadScene completes a non-async load only in the next frame.
			if (!additive) foreach (SceneData s in _scenes.ToArray()) unloadScene(s);
			SceneData scene = addScene(name);
			if (!additive || _activeScene == null || !_activeScene.loaded) _activeScene = scene;
			_registerScene = scene;
			GameObject root, panel = null;
			try { root = new GameObject(name); }
			finally { _registerScene = null; }
			root._placeholder = true;
			foreach (string script in sceneScripts(name))
			{
				if (script.StartsWith("/"))
				{
					_registerScene = scene;
					try { panel = new GameObject(script.Substring(1)); }
					finally { _registerScene = null; }
					panel._placeholder = true;
				}
				Type type = sceneScript(script.TrimStart('/'));
				if (type != null) (script.StartsWith("/") ? panel : root).AddComponent(type);
			}
			return scene;
		}

		internal static void unloadScene(SceneData scene)
		{
			if (!scene.loaded) return;
			foreach (GameObject go in rootObjects(scene)) destroyNow(go);
			scene.loaded = false;
			_scenes.Remove(scene);
		}

		// The game's scenes whose name is not their scripts': a region scene (sc_region_<n>, the region mission's id, or the global map) holds the
		// region's screen, named after the scene as the game's region screens are, the region's presenter, its map camera and, on an object of
		// its own ("/"), the bottom panel; a cutscene scene (sc_cutscene) holds the CutscenePlayer that plays shots and the SequencePlayer
		// (whose controller finds that player) that a quest's play_sequence plays on.
		static readonly KeyValuePair<System.Text.RegularExpressions.Regex, string[]>[] NamedScenes =
		{
			new KeyValuePair<System.Text.RegularExpressions.Regex, string[]>(new System.Text.RegularExpressions.Regex(@"^sc_region_\d+$"), new[] {"RegionScreen", "RegionPresenter", "PlaneCameraController", "/TransitionPanel"}),
			new KeyValuePair<System.Text.RegularExpressions.Regex, string[]>(new System.Text.RegularExpressions.Regex(@"^GlobalMapScreen$"), new[] {"GlobalMapScreen", "RegionPresenter", "PlaneCameraController", "/TransitionPanel"}),
			new KeyValuePair<System.Text.RegularExpressions.Regex, string[]>(new System.Text.RegularExpressions.Regex(@"^sc_cutscene$"), new[] {"CutscenePlayer", "SequencePlayer"}),
			// a battle arena (the battle screen's environment scene): the main camera's effects (BattleScreen.init) and the cutscene player the shots play on (SequenceController)
			new KeyValuePair<System.Text.RegularExpressions.Regex, string[]>(new System.Text.RegularExpressions.Regex(@"^tortuga_tavern$"), new[] {"ImageEffects", "CutscenePlayer"}),
		};

		static IEnumerable<string> sceneScripts(string name)
		{
			foreach (KeyValuePair<System.Text.RegularExpressions.Regex, string[]> named in NamedScenes)
				if (named.Key.IsMatch(name))
					return named.Value;
			return new[] { name };
		}

		internal static Type sceneScript(string name)
		{
			Type caseInsensitive = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic) continue;
				foreach (Type t in loadableTypes(assembly))
				{
					if (!typeof(MonoBehaviour).IsAssignableFrom(t) || t.IsAbstract || t.ContainsGenericParameters) continue;
					if (t.Name == name) return t;
					if (caseInsensitive == null && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) caseInsensitive = t;
				}
			}
			return caseInsensitive;
		}
	}
}
