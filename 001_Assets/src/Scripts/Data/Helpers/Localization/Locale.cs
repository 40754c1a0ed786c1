using System.Collections.Generic;

namespace Data
{
	/// <summary>
	/// Локали игры: те, в которые PlatformStuff переводит язык системы
	/// </summary>
	public static class Locale
	{
		public static readonly List<string> allLocals = new List<string>
		{
			"en_US", "ru_RU", "de_DE", "fr_FR", "es_ES", "it_IT", "pt_BR", "tr_TR", "ja_JP", "ko_KR", "zh_CN", "zh_TW"
		};
	}
}
