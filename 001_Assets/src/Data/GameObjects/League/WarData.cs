/*
 * War state used by LeagueClan.war: the target's id and name, the end time, the side and the
 * battle state.
 */
using Data.GameObjects.Clan;

namespace Data.GameObjects.League {
    public class WarData {
        public string target;
        public string targetName;
        public long ended_at;
        public ClanWarSide side;
        public ClanWarBattleState status;
    }
}
