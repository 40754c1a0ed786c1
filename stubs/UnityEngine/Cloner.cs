// Stand-in for the Unity engine: Instantiate's copy of an object, its children and components, references inside the copy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (!Object.isAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.cloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = copyTree(source, map, pairs);
			root.name = source.name + "(Clone)";
			foreach (var p in pairs) copyFields(p.Key, p.Value, map);
			if (parent != null) Engine.setParent(root.transform, parent, worldPositionStays);
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			Engine.startLife(root);
			return map[original];
		}

		static GameObject copyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name);
			go._activeSelf = source._activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go._placeholder = source._placeholder;
			go._fillDepth = source._fillDepth;
			if (source.transform is RectTransform srt)
			{
				Engine.toRectTransform(go);
				RectTransform rt = (RectTransform)go.transform;
				rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
			}
			go.transform._localPosition = source.transform._localPosition;
			go.transform._localRotation = source.transform._localRotation;
			go.transform._localScale = source.transform._localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source._components)
			{
				if (c is Transform || c._destroyed) continue;
				Component copy = (Component)create(c.GetType());
				copy.gameObject = go;
				if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
				go._components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform._children)
			{
				if (child._destroyed || child.gameObject._destroyed) continue;
				GameObject childCopy = copyTree(child.gameObject, map, pairs);
				childCopy.transform._parent = go.transform;
				go.transform._children.Add(childCopy.transform);
			}
			return go;
		}

		internal static object create(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
		}

		static bool engineOwned(Type t) { return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }
		static bool stubDeclared(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// The stand-ins' own fields are copied whole; the game's fields as Unity does: the serialized ones (public or [SerializeField]).
		static void copyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && !engineOwned(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsLiteral) continue;
					bool stub = stubDeclared(t);
					if (!stub && !serialized(f)) continue;
					f.SetValue(target, cloneValue(f.GetValue(source), map, stub, 0));
				}
		}

		internal static bool serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && serializable(f.FieldType);
		}

		static bool serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || stubDeclared(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(object).Assembly || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool isUnityEvent(Type t)
		{
			for (; t != null; t = t.BaseType) if (t.Name == "UnityEventBase") return true;
			return false;
		}

		static object cloneValue(object value, Dictionary<Object, Object> map, bool whole, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string) return value;
			if (value is Delegate) return null;
			if (depth > 8) return value;
			if (value is Array a && t.GetArrayRank() == 1)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(cloneValue(a.GetValue(i), map, whole, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(cloneValue(item, map, whole, depth + 1));
				return copy;
			}
			// A UnityEvent comes back here as a new, empty instance of its type, so the copy loses
			// the original's persistent listeners, unlike Unity, whose Instantiate copies them
			// with the rest of the serialized fields.
			if (isUnityEvent(t)) return create(t);
			if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
				return Activator.CreateInstance(t, value);
			if (t.Assembly == typeof(object).Assembly) return value;
			if (stubDeclared(t) || t.IsDefined(typeof(SerializableAttribute), false))
			{
				object copy = create(t);
				copyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
