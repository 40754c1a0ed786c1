/// <summary>
/// Журнал игры: сообщения с тегом источника
/// </summary>
public interface ILog
{
	void Log(string tag, string message, bool withStackTrace = false);
	void Log(LogLevels level, string tag, string message, bool withStackTrace = false);
	void LogFormat(string tag, string format, params object[] args);
	void LogFormat(LogLevels level, string tag, string format, params object[] args);
	void LogError(string tag, string message, params object[] args);
	void LogErrorFormat(string tag, string format, params object[] args);

	// true - пишутся только ошибки
	bool mute { get; set; }

	void shutdown();
}
