using UnityEngine;

// Журнал без ILog (статический): строки "[tag] сообщение" в журнал движка
public static class DebugUtility
{
    public static void Log(string tag, string message)
    {
        Debug.Log(string.Format("[{0}] {1}", tag, message));
    }

    public static void LogFormat(string tag, string format, params object[] args)
    {
        Log(tag, string.Format(format, args));
    }

    public static void LogError(string tag, string message)
    {
        Debug.LogError(string.Format("[{0}] {1}", tag, message));
    }
}
