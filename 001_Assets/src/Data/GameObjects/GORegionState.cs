/*
 * Small holders: opened region states keyed by string, a generic availability map, daily reward
 * timing, a player rating and a region id. Available's map starts empty, while RegionStates.opened
 * starts null.
 */
using System.Collections.Generic;

namespace Data.GameObjects
{
	public class RegionStates
	{
		public Dictionary<string,RegionState> opened;
	}

	public class Available
	{
		public Dictionary<string, object> available = new Dictionary<string, object>();
	}

	public class DailyReward
	{
		public long started_at;
		
		public bool active;

		public int duration;
	}

	public class Rating
	{
		public int player;
	}

	public class RegionState
	{
		public string id;
	}
}
