/*
 * Carries one queued notification: its kind, an id that is passed to localization and used as the
 * chat room for private messages, and optional progress numbers, where doneCount must be set
 * whenever count is for the counter to display.
 */
namespace GameGUI.Notification
{
	public class NotificationQueueItemData
	{
		public enum Type
		{
			Quest,
			Achievement,
			PvPBuildingReward,
			PvPBuildingLost,

			TournamentFinished,
			TournamentPlaceDown,
			HeroTaskFinished,
			DailyRewardBuy,
			
			ClanInviteReceive,
			ClanRequestAccepted,
			ClanJoinRequest,
			ClanEventFinished,
			ClanStoreRefresh,
			ClanBossStarted,
			ClanBossFinished,
			ClanStashAvailable,
			ClanAttackAvailable,
			ClanPrepareStarted,
			ClanAttackStarted,
			ClanAttackFinished,
			ClanUnderAttack,
			TechTreeBuffUpdated,
			PrivateMessage,
			ShopSubscription,
			TreashureHuntStart,
			TreashureHuntFinish,
			FactionEventFinish,
			FactionEventStart,
			FactionEventGoalDone,
			FactionEventMilestoneDone,
		}

		public Type type;
		public string id;
		public int? doneCount;
		public int? count;
	}
}
