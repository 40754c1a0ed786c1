// Stand-in for the Unity engine: placeholder objects that stand for prefabs and scene objects that are not there.
// A component added to a placeholder object gets its null serialized references filled with blank objects of their types.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		internal const int MaxDepth = 4;
		// an array or list of assets (sprites, materials...) gets this many blanks: enough for the sets a prefab holds, one per rarity or state
		const int AssetArrayLength = 8;
		const int MaxObjectsPerFill = 3000;
		static int _budget = -1;
		// while a component's own references are made, the components of its blanks wait (their fill and Awake come after):
		// a big prefab gets its direct references first, deeper ones as the budget allows
		internal static List<Component> _waiting;

		internal static GameObject create(string name)
		{
			GameObject go = new GameObject(name);
			go._placeholder = true;
			Engine.toRectTransform(go);
			return go;
		}

		internal static void fill(Component c)
		{
			GameObject go = c.gameObject;
			if (go._fillDepth >= MaxDepth)
			{
				// too deep for blanks: its lists, arrays and serializable objects are still never null
				int budget = _budget;
				_budget = 0;
				try { fillFields(c, go, 0); } finally { _budget = budget; }
				return;
			}
			bool top = _budget < 0;
			if (top) _budget = MaxObjectsPerFill;
			List<Component> outer = _waiting;
			List<Component> made = _waiting = new List<Component>();
			try
			{
				fillFields(c, go, 0);
				_waiting = null;
				foreach (Component waiting in made)
				{
					fill(waiting);
					if (waiting is MonoBehaviour mb && !waiting.gameObject._asset && waiting.gameObject.activeInHierarchy) Engine.awake(mb);
				}
			}
			finally
			{
				_waiting = outer;
				if (top) _budget = -1;
			}
		}

		// The serialized fields of a component, or of a [Serializable] object held in one, as Unity makes them: references get
		// blanks, an array of objects one blank (an array or list of assets AssetArrayLength), a string or another list or array is empty, a [Serializable] object is made and filled
		static void fillFields(object target, GameObject go, int nesting)
		{
			for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					Type type = f.FieldType;
					object current = f.GetValue(target);
					if (isSerializableObject(type))
					{
						if (nesting >= 2) continue;
						object inner = current ?? Activator.CreateInstance(type);
						f.SetValue(target, inner);
						fillFields(inner, go, nesting + 1);
						continue;
					}
					if (!ReferenceEquals(current, null)) continue;
					if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
					{
						Type element = type.GetElementType();
						Array blanks = Array.CreateInstance(element, _budget <= 0 ? 0 : isAsset(element) ? AssetArrayLength : 1);
						for (int i = 0; i < blanks.Length; i++) blanks.SetValue(blank(element, f.Name, go), i);
						f.SetValue(target, blanks);
						continue;
					}
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && isAsset(type.GetGenericArguments()[0]) && _budget > 0)
					{
						System.Collections.IList list = (System.Collections.IList) Activator.CreateInstance(type);
						for (int i = 0; i < AssetArrayLength; i++) list.Add(blank(type.GetGenericArguments()[0], f.Name, go));
						f.SetValue(target, list);
						continue;
					}
					if (!typeof(Object).IsAssignableFrom(type))
					{
						object empty = emptySerialized(type);
						if (empty != null) f.SetValue(target, empty);
						continue;
					}
					if (_budget <= 0) continue;
					Object value = blank(type, f.Name, go);
					if (!ReferenceEquals(value, null)) f.SetValue(target, value);
				}
		}

		// a sprite, material, scriptable object...: not a scene object, not abstract
		static bool isAsset(Type type)
		{
			return typeof(Object).IsAssignableFrom(type) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object);
		}

		static bool isSerializableObject(Type type)
		{
			return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray && !type.IsGenericType && type.Namespace != null
				&& !type.Namespace.StartsWith("System") && type.GetConstructor(Type.EmptyTypes) != null;
		}

		static object emptySerialized(Type type)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			return null;
		}

		// A loaded scriptable object (settings...): its null serialized references to assets get blank assets, those to
		// prefabs (GameObject or component fields) placeholder prefabs.
		internal static void fillAsset(ScriptableObject so)
		{
			for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || !typeof(Object).IsAssignableFrom(ft)) continue;
					if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || !ReferenceEquals(f.GetValue(so), null)) continue;
					Object value = null;
					if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
					{
						GameObject prefab = create(f.Name);
						prefab._asset = true;
						prefab._scene = null;
						Type concrete = ft == typeof(GameObject) ? null : concreteComponent(ft);
						value = ft == typeof(GameObject) ? prefab : concrete == null ? null : prefab.GetComponent(concrete);
					}
					else if (!ft.IsAbstract && ft != typeof(Object) && !typeof(ScriptableObject).IsAssignableFrom(ft)) value = asset(ft, f.Name);
					if (!ReferenceEquals(value, null)) f.SetValue(so, value);
				}
		}

		static Object blank(Type type, string name, GameObject owner)
		{
			if (type == typeof(GameObject)) return child(owner, name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				Type concrete = concreteComponent(type);
				return concrete == null ? null : child(owner, name).GetComponent(concrete);
			}
			if (type.IsAbstract || type == typeof(Object)) return null;
			return asset(type, name);
		}

		static GameObject child(GameObject owner, string name)
		{
			_budget--;
			GameObject go = create(name);
			go._fillDepth = owner._fillDepth + 1;
			// too deep to get its own references filled: it stays inactive, so nothing of it runs with them missing
			if (go._fillDepth >= MaxDepth) go._activeSelf = false;
			go.transform.SetParent(owner.transform, false);
			return go;
		}

		// A blank asset (sprite, material, font, scriptable object...) named after where it stands.
		internal static Object asset(Type type, string name)
		{
			Object o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Cloner.create(type);
			o.name = name;
			return o;
		}

		static readonly Dictionary<Type, Type> _concrete = new Dictionary<Type, Type>();

		// The type itself when it can be added, else for an abstract stand-in type a concrete subclass from the stand-ins
		// (TMP_Text -> TextMeshProUGUI, Graphic -> Image...); none for the game's own abstract types.
		internal static Type concreteComponent(Type type)
		{
			if (type.ContainsGenericParameters) return null;
			if (!type.IsAbstract) return type;
			if (type.Assembly != typeof(Object).Assembly) return null;
			if (_concrete.TryGetValue(type, out Type found)) return found;
			foreach (Type t in Engine.loadableTypes(type.Assembly))
			{
				if (t.IsAbstract || t.ContainsGenericParameters || !type.IsAssignableFrom(t)) continue;
				if (found == null || (t.Name.EndsWith("UGUI") && !found.Name.EndsWith("UGUI")) || (t.Name == "Image" && found.Name != "Image")) found = t;
			}
			return _concrete[type] = found;
		}
	}
}
