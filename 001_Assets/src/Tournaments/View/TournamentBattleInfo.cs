namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Запись журнала боёв турнира: кто на кого напал и чем кончилось
	/// </summary>
	public class TournamentBattleInfo
	{
		public enum BattleType
		{
			attack,
			defend
		}

		public BattleType type;
		public string opponentId;
		/// <summary>true - бой выигран игроком</summary>
		public bool result;
		/// <summary>Время боя (секунды сервера)</summary>
		public long time;
	}
}
