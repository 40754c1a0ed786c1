// Stand-in for the Unity engine (UnityEngine.Resources): text assets are real files from the "Resources" folders of the game tree
// (Engine.gameTree); every other asset is a blank placeholder of its type, named after its path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static List<string> _roots;
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		internal static void clearCache() { _roots = null; _cache.Clear(); }

		// Every folder named "Resources" under the game tree (its 001_Assets and 002_Notifications when there).
		static List<string> roots
		{
			get
			{
				if (_roots != null) return _roots;
				_roots = new List<string>();
				string tree = Engine.gameTree;
				List<string> tops = new List<string>();
				foreach (string part in new[] { "001_Assets", "002_Notifications" })
					if (Directory.Exists(Path.Combine(tree, part))) tops.Add(Path.Combine(tree, part));
				if (tops.Count == 0 && Directory.Exists(tree)) tops.Add(tree);
				foreach (string top in tops) collect(top, _roots);
				return _roots;
			}
		}

		static void collect(string dir, List<string> found)
		{
			string name = Path.GetFileName(dir);
			if (name == "bin" || name == "obj" || name.StartsWith(".")) return;
			if (name == "Resources") found.Add(dir);
			try { foreach (string sub in Directory.GetDirectories(dir)) collect(sub, found); }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}

		// The file for a path without extension (path.*), matched exactly first, then ignoring case.
		internal static string findFile(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			string folder = Path.GetDirectoryName(path) ?? "", name = Path.GetFileName(path);
			foreach (bool ignoreCase in new[] { false, true })
				foreach (string root in roots)
				{
					string dir = Path.Combine(root, folder);
					if (!Directory.Exists(dir)) continue;
					foreach (string file in Directory.GetFiles(dir))
					{
						if (file.EndsWith(".meta")) continue;
						string fileName = Path.GetFileName(file);
						if (string.Equals(fileName, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ||
							string.Equals(Path.GetFileNameWithoutExtension(file), name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
							return file;
					}
				}
			return null;
		}

		static TextAsset textAsset(string file)
		{
			string key = "file|" + file;
			if (_cache.TryGetValue(key, out Object cached)) return (TextAsset)cached;
			TextAsset asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
			_cache[key] = asset;
			return asset;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = findFile(path);
				if (file != null) return textAsset(file);
				if (type == typeof(TextAsset)) return null;
			}
			if (type == typeof(Object) || type == typeof(GameObject)) return prefab(path);
			if (typeof(Component).IsAssignableFrom(type))
			{
				Type concrete = Placeholders.concreteComponent(type);
				return concrete == null ? null : prefab(path).GetComponent(concrete);
			}
			if (type.IsAbstract) return null;
			string key = type.FullName + "|" + path;
			if (!_cache.TryGetValue(key, out Object asset))
			{
				_cache[key] = asset = Placeholders.asset(type, Path.GetFileName(path));
				if (asset is ScriptableObject so)
				{
					Placeholders.fillAsset(so);
					// a settings asset takes its saved fields from the JSON file of its path, where there is one
					if (findFile(path) is string data)
						foreach (System.Text.Json.JsonProperty p in System.Text.Json.JsonDocument.Parse(File.ReadAllText(data)).RootElement.EnumerateObject())
							type.GetField(p.Name)?.SetValue(so, System.Text.Json.JsonSerializer.Deserialize(p.Value, type.GetField(p.Name).FieldType,
								new System.Text.Json.JsonSerializerOptions { IncludeFields = true, Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } }));
				}
			}
			return asset;
		}

		// The placeholder prefab loaded from a path: outside the scenes, no life cycle; Instantiate makes live copies of it.
		static GameObject prefab(string path)
		{
			string key = "prefab|" + path;
			if (_cache.TryGetValue(key, out Object cached) && cached) return (GameObject)cached;
			GameObject go = Placeholders.create(Path.GetFileName(path));
			go._asset = true;
			go._scene = null;
			if (Engine.sceneScript(go.name) is Type script) go.AddComponent(script); // a prefab named after its script holds it, as the game's GUI prefabs do
			_cache[key] = go;
			return go;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

		// The text assets of a folder; no other kind of asset is there.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			if (path == null) return found.ToArray();
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) { TextAsset sheet = Load<TextAsset>(path); return sheet == null ? found.ToArray() : Array.ConvertAll(sheet.text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries), name => Load(path + "/" + name.Trim(), systemTypeInstance)); } // a sheet: its sprites' names in a text file of its name
			foreach (string root in roots)
			{
				string dir = Path.Combine(root, path.Replace('\\', '/').Trim('/'));
				if (!Directory.Exists(dir)) continue;
				List<string> files = new List<string>(Directory.GetFiles(dir));
				files.Sort(StringComparer.Ordinal);
				foreach (string file in files) if (!file.EndsWith(".meta")) found.Add(textAsset(file));
			}
			return found.ToArray();
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		// The asset is there at once; the request is done on the next frame.
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest(Load(path, type));
			Engine.nextFrame(() => { request.complete(); return true; });
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.complete(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }

		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.findObjects(type, true).ToArray(); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.findObjects(typeof(T), true).ConvertAll(o => (T)o).ToArray(); }
	}

	public class ResourceRequest : AsyncOperation
	{
		readonly Object _asset;
		internal ResourceRequest(Object asset) { _asset = asset; }
		public Object asset { get { return _asset; } }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset() : this(new byte[0]) { }
		public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text ?? "")) { }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public byte[] bytes { get { return (byte[])_bytes.Clone(); } }

		public string text
		{
			get { using (StreamReader r = new StreamReader(new MemoryStream(_bytes), System.Text.Encoding.UTF8, true)) return r.ReadToEnd(); }
		}

		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in Engine.loadableTypes(a))
					if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			return null;
		}

		// Runs Awake and OnEnable, as Unity does.
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Cloner.create(type);
			o.name = "";
			Engine.call(o, "Awake");
			Engine.call(o, "OnEnable");
			return o;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
