/*
 * Writes game log lines to Unity's Debug console, and hands out itself from create as the ILog.
 * Every overload funnels into Log(level, tag, message), which filters, optionally appends the
 * stack trace, prefixes the tag and picks the Debug method by level.
 */
using UnityEngine;

namespace Platform
{
	/// <summary>
	/// Журнал игры поверх Debug: отдаёт себя как ILog
	/// </summary>
	public class LogFactory : Core.IClassFactory<ILog>, ILog
	{
		private bool _shutdown;

		/// <summary>
		/// Every create call returns this same instance, so all holders share one mute and shutdown
		/// state.
		/// </summary>
		public object create()
		{
			return this;
		}

		// true - пишутся только ошибки
		public bool mute { get; set; }

		public void Log(string tag, string message, bool withStackTrace = false)
		{
			Log(LogLevels.Debug, tag, message, withStackTrace);
		}

		public void Log(LogLevels level, string tag, string message, bool withStackTrace = false)
		{
			// When muted, only Error gets through, so warnings are dropped too; after shutdown
			// nothing is written.
			if (_shutdown || (mute && level != LogLevels.Error))
			{
				return;
			}

			if (withStackTrace)
			{
				message = message + "\n" + System.Environment.StackTrace;
			}

			// For example, tag "Net" and message "ok" give "[Net] ok".
			string line = string.Format("[{0}] {1}", tag, message);
			switch (level)
			{
				case LogLevels.Error:
					Debug.LogError(line);
					break;
				case LogLevels.Warning:
					Debug.LogWarning(line);
					break;
				default:
					Debug.Log(line);
					break;
			}
		}

		public void LogFormat(string tag, string format, params object[] args)
		{
			Log(LogLevels.Debug, tag, string.Format(format, args));
		}

		public void LogFormat(LogLevels level, string tag, string format, params object[] args)
		{
			Log(level, tag, string.Format(format, args));
		}

		public void LogError(string tag, string message, params object[] args)
		{
			// Formats only when args are given, so a message with literal braces and no args is
			// passed through unchanged instead of making string.Format throw.
			Log(LogLevels.Error, tag, args.Length > 0 ? string.Format(message, args) : message);
		}

		public void LogErrorFormat(string tag, string format, params object[] args)
		{
			Log(LogLevels.Error, tag, string.Format(format, args));
		}

		public void shutdown()
		{
			// Nothing in this class clears the flag, so logging stays off for good after this
			// call.
			_shutdown = true;
		}
	}
}
