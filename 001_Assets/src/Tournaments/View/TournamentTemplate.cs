using System.Collections.Generic;
using Game.Requirements;

namespace Game.PvP.Tournaments
{
	/// <summary>
	/// Шаблон турнира (tournaments.json)
	/// </summary>
	public class TournamentTemplate
	{
		/// <summary>Вид турнира ("place" - за места)</summary>
		public string type;
		public string ident;
		public string title_loc;
		/// <summary>1 - турнир включён</summary>
		public int enable;
		/// <summary>Сколько секунд идёт турнир от начала</summary>
		public long duration;
		public List<Requirement> requirements;
	}
}
