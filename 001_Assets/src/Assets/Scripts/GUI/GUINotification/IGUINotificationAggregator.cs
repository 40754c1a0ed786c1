/*
 * Declares notification categories and the aggregator contract. Listeners subscribe to chosen
 * categories, the aggregator holds string ids per category, and it is told when entries are added,
 * removed, seen or updated. A listener registers for any number of types at once through params
 * and is dropped with removeNotifiable.
 */
using System.Collections.Generic;

namespace GameGUI.Notification
{
    /// <summary>
    /// Values are explicit and grouped by tens per feature, so members can be reordered freely, but
    /// a new member needs an unused number. The clan block runs 120 to 128 and then jumps to 133,
    /// because 129 to 132 belong to other groups.
    /// </summary>
    public enum NotificationType
    {
        TournamentNew = 0,
        TournamentFinished = 1,

        HeroNew = 10,
        HeroUnlock = 11,
        HeroUpgrade = 12,

        QuestNew = 20,
        QuestFinished = 21,
        QuestDailyReward = 22,
        EventQuestFinished = 23,

        AchievementFinished = 30,

        PvPBuildingNew = 40,
        PvPBuildingReward = 41,
        PvPBuildingToCapture = 42,

        RegionNew = 50,
        RegionBoss = 51,
        RegionExtraEncounter = 52,

        Weekly = 60,

        VIPStatus = 70,

        DailyRewardClaim = 80,
        DailyRewardBuy = 81,

        SocialHelpshift = 90,

        HeroTaskNew = 100,
        HeroTaskClaim = 101,

        ShopFreeBooster = 110,

        ClanInvite = 120,
        Chat = 121,
        ClanJoin = 122,
        ClanEvent = 123,
        ClanShop = 124,
        ClanBossStart = 125,
        ClanBossFinished = 126,
        ClanStash = 127,
        ClanWar = 128,
        ClanLeagueEndSeason = 133,

        ShopCashBack = 129,

        ShipUpgrade = 130,

        ShopSubscription = 131,

        TreasureHuntReward = 132,
        NewsFeed = 134,
        FactionEventReward = 135,
        MercsNew = 136,
        EventHeroTask = 138,
    }

    public interface IGUINotificationAggregator
    {
        void addNotifiable(Notifiable listener, params NotificationType[] notificationTypes);
        void removeNotifiable(Notifiable listener);

        void removeNotifications(NotificationType notificationType);
        void removeNotification(NotificationType notificationType, string notification);
        void seenNotifications(NotificationType notificationType);

        List<string> notificationsForType(NotificationType type);
        /// <summary>
        /// Unlike the overload above, this one takes the id list as an argument instead of
        /// returning it; the Add variant below also takes a list.
        /// </summary>
        void notificationsForType(NotificationType type, List<string> notifications);
        void notificationsForTypeAdd(NotificationType type, List<string> notifications);

        void enqueue(NotificationQueueItemData item);

        void notifyUpdated(NotificationType notificationType, string notificationId);
        /// <summary>
        /// The type is nullable and defaults to null, so this overload can be called with no
        /// argument at all.
        /// </summary>
        void notifyUpdated(NotificationType? type = null);

        void removeObsolete(List<string> current, List<string> saved);
        void removeObsoleteSeen(List<string> current, NotificationType type);
    }
}
