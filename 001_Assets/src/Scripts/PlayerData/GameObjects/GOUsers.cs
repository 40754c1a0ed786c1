/*
 * Data for other users and the ladders. users_info maps string ids to display data, and GOLadder
 * keeps ordered id lists plus daily power-delta entries for both users and clans. The lists start
 * empty rather than null.
 */
using System.Collections.Generic;
using Data.GameObjects.Clan;

namespace Data.GameObjects
{
	/// <summary>
	/// Pairs an id with its info and a power change.
	/// </summary>
	public class GOUserInfoWrapper
	{
		public string id;
		public GOUserInfo data;
		public int power_delta;
	}

	public class GOUsers
	{
		public Dictionary<string, GOUserInfo> users_info = new Dictionary<string, GOUserInfo>();
		public GOLadder ladders = new GOLadder();
	}

	public class GOUserInfo
	{
		public string name;
		public bool locked;
		public bool show_clan_tag;
		public string avatar;
		public int power;
		public int rating;
		public ProfileStatus status;
		public long last_online;
		public int level;
		public GOClanInfo clan;
		public int position;
		public bool show_vip;
		public GOVIPStatus vip_status;
	}

	public class GOLadder
	{
		public int my_daily_delta;
		public int my_clan_daily_delta;
		public List<string> user_ladder = new List<string>();
		public List<string> clan_ladder = new List<string>();
		public List<DailyLadder> user_daily_ladder = new List<DailyLadder>();
		public List<DailyLadder> clan_daily_ladder = new List<DailyLadder>();
	}

	/// <summary>
	/// One row of a daily ladder: an id and its power change.
	/// </summary>
	public class DailyLadder
	{
		public string id;
		public int power_delta;
	}
}
