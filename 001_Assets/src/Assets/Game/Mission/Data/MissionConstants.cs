/*
 * Holds string constants for mission actions and names: two action verbs, base mission kinds, a
 * submission marker, and prefixes for bosses, region screens, daily, weekly and PvP quests and
 * unlock quests.
 */
namespace Game.Mission {

    public static class MissionConstants {

        public static class Action {
			public const string Open = "open";
			public const string Talk = "talk";
		}

        /// <summary>
        /// C# const strings are copied into each assembly that uses them at compile time, so
        /// changing a value needs those assemblies rebuilt.
        /// </summary>
        public static class Name {
			public const string Standard = "standard";
			public const string Encounter = "encounter";
			public const string Submission = "submission";

			public const string SubmissionMarker = "@";

			public const string BossPrefix = "landmark";

			public const string RegionScreenPrefix = "sc_region";
			public const string ChestQuestPrefix = "daily_chest";

			public const string ShipsQuestPrefix = "daily_ship";

			public const string WeekQuestPrefix = "weekly";

			public const string PvPShipPrefix = "pvp_ship";

			public const string ShipsOpenQuestPrefix = "quest_ship_enable";

			public const string ClanUnlockQuestPrefix = "quest_clan_unlock";

			public const string AutobattlePVEEnabledQuestPrefix = "quest_autobattle_pve_enabled";

			public const string AutobattlePVPEnabledQuestPrefix = "quest_autobattle_pvp_enabled";
		}
	}
}
