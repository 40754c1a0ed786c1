/*
 * Store product categories in lowercase, with implicit values from heroes at 0 to unique at 10;
 * the blank line does not affect numbering.
 */
namespace Game.Store {
    public enum ProductCategory {
        heroes,
        premium,
        gold,

        clan,
        auto_battle,
        ship,
        tech_points,
        cash_back,
        subscription,
        avatars,
        unique
    }
}
