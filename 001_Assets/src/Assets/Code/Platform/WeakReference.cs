/*
 * Typed wrapper over System.WeakReference that holds a target without keeping it alive. The getter
 * returns null once the target is collected or destroyed by Unity, and available reports whether
 * it returns an object.
 */
using System;

namespace Platform
{
	public class WeakReference<T> where T : class
	{
		private WeakReference _instance;

		public WeakReference() { }

		public WeakReference(T value)
		{
			instance = value;
		}

		public T instance
		{
			get
			{
				if (_instance == null || !_instance.IsAlive)
				{
					return null;
				}

				T obj = _instance.Target as T;

				// Unity's overloaded null check catches destroyed objects. A target that isn't a
				// UnityEngine.Object also casts to null here, so only Unity objects are ever
				// returned.
				if (obj as UnityEngine.Object == null)
				{
					// Unity destroyed this object
					return null;
				}

				return obj;
			}
			set
			{
				_instance = new WeakReference(value);
			}
		}

		public bool available
		{
			get
			{
				return instance != null;
			}
		}
	}
}
