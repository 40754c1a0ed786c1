using System.Collections.Generic;
using Data.GameObjects.Tournament;
using Game.PvP.Tournaments;

namespace GameGUI.Windows.Tournament
{
	/// <summary>
	/// Турнир: данные игрока, шаблон, статус и участники
	/// </summary>
	public class TournamentWrapper
	{
		public readonly string id;
		public readonly GOTournamentAllData data;
		public readonly TournamentTemplate template;
		public TournamentStatus status;
		public List<UserWrapper> users = new List<UserWrapper>();

		public TournamentWrapper(string id, GOTournamentAllData data, TournamentTemplate template)
		{
			this.id = id;
			this.data = data;
			this.template = template;
		}

		/// <summary>
		/// Время окончания турнира: начало (идущего или доступного) + длительность
		/// </summary>
		public long timeEnd
		{
			get
			{
				long start = data.active != null ? data.active.start : data.available != null ? data.available.start : 0;
				return start + template.duration;
			}
		}
	}
}
