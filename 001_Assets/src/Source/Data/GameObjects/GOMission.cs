/*
 * Mission data. GOMission holds a player's progress: active and finished episode keys, per-episode
 * state, encounters and a stash. GOMissionTemplate is the fixed layout with its episode templates
 * and rewards. GOMissionHero is a compact hero record that implements IHero over short field
 * names, giving the same accessors as GOHero.
 */
using System.Collections.Generic;
using Game;
using Game.Auxiliary;

namespace Data.GameObjects
{
    public class EncounterExtra
    {
        public int l;
    }

    public class GOMissionHero : IHero
    {
        public string id;

        public int l;

        public int enhancement;

        public int gear_level;

	    public List<GearData> gear;

	    public List<GearData> gems;

	    public List<GearData> skillbooks;

	    public long expired_at; //-1 for eternal

		public string merc_id;

		/// <summary>
		/// Each IHero accessor returns its field directly; level reads l.
		/// </summary>
		public int level {
			get { return l; }
		}

		public int enhanceLevel {
			get { return enhancement; }
		}

		public int gearLevel {
			get { return gear_level; }
		}

		public List<GearData> gearData {
			get { return gear; }
		}
		
		public List<GearData> gemsData {
			get { return gems; }
		}

		public List<GearData> skillbooksData {
			get { return skillbooks; }
		}
	}

	public class GOMission
	{
		public string id;

		public int level;

		public List<string> active_episodes;

		public List<string> finished_episodes;

		public Dictionary<string, GOLevelObjectState> episodes;

		public Dictionary<string, EncounterExtra> encounter;

		public GOMissionStash stash;

		public string mid;
	}

	public class GOMissionStash
	{
		public int turn_count;
	}

	public class GOMissionTemplate
	{
		public string id;

		public string type;

		public int level;

		public bool extra_encounter;

		public int max_level;

		public int turn_limit;

		public List<string> initial_episodes;

		public Dictionary<string, GOLevelObject> episodes;

		public string battle_arena;

		public string initial_quest;

		public RecompenseHelper level_rewards;

		public bool hard_mode;

		public bool dont_hide_on_finish;
		/// <summary>
		/// An encounter is main only when it is neither extra nor hard mode; either flag alone
		/// excludes it.
		/// </summary>
		public bool isMainEncounter
		{
			get { return !extra_encounter && !hard_mode; }
		}
	}
}
