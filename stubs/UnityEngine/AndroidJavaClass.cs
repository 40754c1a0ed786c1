// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJavaClass): no device; calls are recorded in AndroidJavaObject.calls and answer defaults.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// One call made to Java: the class, the method, the arguments.
	public class AndroidJavaCall
	{
		public string className;
		public string methodName;
		public object[] args;
		public bool isStatic;

		public override string ToString()
		{
			return className + (isStatic ? "." : "#") + methodName + "(" + string.Join(", ", args) + ")";
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		// Every call made so far, in order (a test reads it back and may Clear it).
		public static readonly List<AndroidJavaCall> calls = new List<AndroidJavaCall>();

		protected readonly string _className;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			record(methodName, args, false);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			record(methodName, args, false);
			return answer<T>();
		}

		public void CallStatic(string methodName, params object[] args)
		{
			record(methodName, args, true);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			record(methodName, args, true);
			return answer<T>();
		}

		public void Dispose()
		{
		}

		private void record(string methodName, object[] args, bool isStatic)
		{
			lock (calls)
			{
				calls.Add(new AndroidJavaCall { className = _className, methodName = methodName, args = args ?? new object[0], isStatic = isStatic });
			}
		}

		// The default of T; an empty array for an array; a blank object for a Java object.
		private static T answer<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(string.Empty);
			}
			if (typeof(T).IsArray)
			{
				return (T)(object)Array.CreateInstance(typeof(T).GetElementType(), 0);
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
