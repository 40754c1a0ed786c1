using System.Collections.Generic;

namespace Data.Settings
{
	/// <summary>
	/// Настройки показа сообщений-насмешек (settings.json, custom_messages).
	/// Интервалы по источнику сообщения: [секунды] или [от, до]
	/// </summary>
	public class CustomMessageSettings
	{
		/// <summary>Сколько секунд сообщение на экране</summary>
		public int show_time;
		/// <summary>Пауза между сообщениями</summary>
		public Dictionary<string, List<int>> betwixt;
		/// <summary>Задержка перед первым сообщением</summary>
		public Dictionary<string, List<int>> delay;
		/// <summary>Через сколько можно повторить сообщение</summary>
		public Dictionary<string, List<int>> replay;
	}
}
