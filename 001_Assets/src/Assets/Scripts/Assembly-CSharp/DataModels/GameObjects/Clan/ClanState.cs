using System.Collections.Generic;

namespace Data.GameObjects.Clan
{
	/// <summary>
	/// Состояние клана игрока (clan.state): журнал событий клана
	/// </summary>
	public class ClanState
	{
		public List<ClanLog> log = new List<ClanLog>();
	}
}
