using System;

namespace GameGUI
{
	/// <summary>
	/// Настройки показа профиля: показывать ли клан (и вопреки настройке игрока)
	/// </summary>
	[Serializable]
	public class ProfileShowSettings
	{
		public bool isShowClan = true;
		public bool ignoreUserClanSettings;
	}
}
