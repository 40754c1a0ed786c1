/*
 * Shop category states, from Open at 0 through BuffActive at 4.
 */
namespace Game.Store {
    public enum ShopCategoryStatus {
        Open,
        Available,
        Locked,
        Cooldown,
        BuffActive,
    }
}
