/*
 * Senders that can raise a block; values are implicit, BoosterScreen 0 through ClanEvent 9, so
 * inserting a member shifts every later one.
 */
namespace GameGUI {
    public enum BlockSender {
        BoosterScreen,
        ShopModel,
        ScreenTransition,
        CameraTransition,
        QuestAction,
        BattleScreen,
        ClanWar,
        TechTree,
        Task,
        ClanEvent
    }
}
