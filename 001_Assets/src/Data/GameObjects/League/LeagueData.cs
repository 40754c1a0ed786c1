/*
 * League messages. DivisionMessage pairs LeagueMeta with divisions keyed by string, and LeagueMeta
 * holds the current Season plus league names and counts. meta and season start as new objects,
 * while divisions and leagues start null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Data.GameObjects.League {
    public class DivisionMessage {
        public LeagueMeta meta = new LeagueMeta();
        public Dictionary<string, Division> divisions;
    }

    [UsedImplicitly]
    public class LeagueMeta {
        public Season season = new Season();
        public string current_max_league;
        public int current_max_league_count;
        public string division;
        public string league;
        public Dictionary<string, int> leagues;
    }

    [UsedImplicitly]
    public class Season {
        public int id;
        public string name;
        public SeasonStatus status;
        public long started_at;
        public long ended_at;
    }
}
