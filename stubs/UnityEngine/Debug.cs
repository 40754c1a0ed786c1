// Stand-in for the Unity engine (UnityEngine.Debug): logs to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		/// <summary>
		/// Fixed at true in this stub, while Unity gives false in a player built without the
		/// development option.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { write(LogType.Log, message); }
		public static void Log(object message, Object context) { write(LogType.Log, message); }
		public static void LogWarning(object message) { write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { write(LogType.Warning, message); }
		public static void LogError(object message) { write(LogType.Error, message); }
		public static void LogError(object message, Object context) { write(LogType.Error, message); }
		public static void LogException(Exception exception) { write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { write(LogType.Exception, exception); }
		public static void LogFormat(string format, params object[] args) { write(LogType.Log, string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { write(LogType.Log, string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { write(LogType.Warning, string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { write(LogType.Warning, string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { write(LogType.Error, string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { write(LogType.Error, string.Format(format, args)); }
		public static void LogAssertion(object message) { write(LogType.Assert, message); }

		public static void Assert(bool condition) { if (!condition) write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) write(LogType.Assert, message); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		/// <summary>
		/// Does nothing in this stub, while in the Unity editor it pauses play mode.
		/// </summary>
		public static void Break() { }

		static void write(LogType type, object message)
		{
			string text, stack = "";
			if (message is Exception e) { text = e.GetType().FullName + ": " + e.Message; stack = e.InnerException != null ? e.ToString() : e.StackTrace ?? ""; }
			else text = message == null ? "Null" : message.ToString();
			string line = type + ": " + text;
			if (type == LogType.Log) Console.WriteLine(line);
			else Console.Error.WriteLine(stack.Length > 0 ? line + Environment.NewLine + stack : line);
			Application.raiseLog(text, stack, type);
		}
	}
}
