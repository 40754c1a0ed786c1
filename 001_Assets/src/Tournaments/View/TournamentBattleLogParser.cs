using System;
using System.Collections.Generic;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Журнал боёв участника турнира (GOTournamentUser.battle_log): каждая запись - список
	/// [тип ("attack" | "defend"), id соперника, результат (1 - победа игрока, 0 - поражение), время боя].
	/// Новые бои - первыми.
	/// </summary>
	public static class TournamentBattleLogParser
	{
		public static List<TournamentBattleInfo> battle_log_parsed(List<List<object>> battleLog)
		{
			var result = new List<TournamentBattleInfo>();
			if (battleLog == null)
				return result;

			foreach (var entry in battleLog)
			{
				if (entry == null || entry.Count < 3)
					continue;

				var info = new TournamentBattleInfo
				{
					type = Convert.ToString(entry[0]) == "defend" ? TournamentBattleInfo.BattleType.defend : TournamentBattleInfo.BattleType.attack,
					opponentId = Convert.ToString(entry[1]),
					result = Convert.ToInt32(entry[2]) != 0,
					time = entry.Count > 3 ? Convert.ToInt64(entry[3]) : 0
				};
				result.Add(info);
			}

			result.Sort((battle1, battle2) => battle2.time.CompareTo(battle1.time));
			return result;
		}
	}
}
