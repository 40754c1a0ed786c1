/*
 * Data for the treasure-hunt event: available entries keyed by string, the current event with its
 * timing, a log of teams per user, and rewards.
 */
using System.Collections.Generic;
using Game.Auxiliary;

namespace Data.GameObjects
{
	public class GOTreasureHunt
	{
		public Dictionary<string, int> available;
		public GOTreasureHuntEvent active;
		public GOTreasureHuntActiveEventInfo event_active;
		public List<GOTreasureHuntLogItem> log;
		public GOTreasureHuntRewards rewards;
	}

	public class GOTreasureHuntEvent
	{
		public string ident;
		public string status;
	}

	public class GOTreasureHuntActiveEventInfo
	{
		public long started_at;
		public long expired_at;
		public int event_id;

		/// <summary>
		/// For example, started_at 2000 and expired_at 5000 give 3000, in the same unit as the
		/// timestamps.
		/// </summary>
		public long duration => this.expired_at - this.started_at;
	}

	public class GOTreasureHuntLogItem
	{
		public string ident;
		public string user_id;
		public List<GOMissionHero> team;
	}

	public class GOTreasureHuntRewards
	{
		public string ident;
		public RecompenseHelper rewards;
	}
}
