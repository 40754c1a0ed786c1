/*
 * Supplies the group keys under which StatDataAggregator stores field registrations, plus the
 * string names of common fields, so callers share one spelling.
 */
namespace Game.Stat
{
    /// <summary>
    /// Имена общих полей статистики и группы, в которых их собирает IStatDataAggregator
    /// </summary>
    public static class StatFieldsName
    {
        /// <summary>
        /// Each member is a separate key: global and Global are distinct groups, so fields
        /// registered under one are not added to events sent with the other.
        /// </summary>
        public enum FieldGroups
        {
            defaultGroup,
            global,
            Global,
            Player,
            Server,
            sender,
            Targeted,
            GroupGameBasics,
            AdvertisingAnalytics,
            fb_analytics,
            client_ui,
            cutscenes,
            BattlePvE,
            BattlePvP,
            BattlePvPShip,
            BattlePvPBuiding,
            BattleClanWar,
            BattleTreasureHunt,
            BattleHeroStamina,
            UserInfo
        }

        /// <summary>
        /// Field names kept under Pd; like the top-level constants, each value is the same text as
        /// its name.
        /// </summary>
        public static class Pd
        {
            public const string window_name = "window_name";
        }

        public const string uid = "uid";
        public const string lvl = "lvl";
        public const string heroes = "heroes";
        public const string resting_heroes = "resting_heroes";
        public const string device = "device";
        public const string os_version = "os_version";
        public const string environment = "environment";
        public const string power_current = "power_current";
        public const string power_total = "power_total";
        public const string pvp_rating = "pvp_rating";
        public const string daily_01 = "daily_01";
        public const string daily_02 = "daily_02";
        public const string daily_03 = "daily_03";
        public const string daily_04 = "daily_04";
        public const string daily_05 = "daily_05";
    }
}
