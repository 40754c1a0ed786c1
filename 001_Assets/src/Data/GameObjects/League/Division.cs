using System.Collections.Generic;
using Data.GameObjects.Clan;
using JetBrains.Annotations;

namespace Data.GameObjects.League {
    [UsedImplicitly]
    public class Division {
        /// <summary>
        /// Holds ints, while clans is keyed by strings.
        /// </summary>
        public List<int> order;
        public string league;
        public Dictionary<string, LeagueClan> clans;
    }

    public class LeagueClan : GOInnerClanInfo {
        public int id;
        public string server;
        public int position; //This one is needed for attack calendar
        public int user_count;
        public WarData war;
        public int avg_power; //This one is needed for attack calendar
        public int avg_rating;
        public int sum_rating;
        public int sum_power; //This one is needed for attack calendar as fat finger
        /// <summary>
        /// Starts empty, so a clan with no cooldowns needs no null check.
        /// </summary>
        public Dictionary<string, CooldownData> cooldowns = new Dictionary<string, CooldownData>();
    }
}
