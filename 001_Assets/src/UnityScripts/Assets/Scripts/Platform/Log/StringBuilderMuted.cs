using System.Text;

namespace Platform.Log
{
	/// <summary>
	/// Собирает длинное сообщение для журнала; пока журнал заглушен (пишутся только ошибки), текст не собирается.
	/// </summary>
	public class StringBuilderMuted
	{
		private readonly ILog _log;
		private readonly StringBuilder _builder = new StringBuilder();

		public StringBuilderMuted(ILog log)
		{
			_log = log;
		}

		public static StringBuilderMuted operator +(StringBuilderMuted message, string text)
		{
			if (!message._log.mute)
				message._builder.Append(text);
			return message;
		}

		public override string ToString()
		{
			return _builder.ToString();
		}
	}
}
