/*
 * Holds server request names as string constants under RMName.
 */
using Data.Battle;


namespace Data.Server
{
	public static class RMName
	{
		public const string LevelUp = "level_up";

		public const string CheckGoals = "quest_check_goals";

		public const string Sync = "sync";

		public const string MissionAction = "mission_action";

		/// <summary>
		/// Name and value differ: EncounterCompletion holds "level_rewards".
		/// </summary>
		public const string EncounterCompletion = "level_rewards";

		public const string TournamentsUpdate = "tournaments_update";

		/// <summary>
		/// The finish and rewards constants use a shortened "tour_" prefix in their values, unlike
		/// TournamentsUpdate.
		/// </summary>
		public const string TournamentFinish = "tour_finish";

		public const string TournamentRewards = "tour_rewards";

        public const string QuestActivate = "quest_activate";

        public const string QuestComplete = "quest_complete";

        public const string QuestCancel = "quest_cancel";
    }
}
