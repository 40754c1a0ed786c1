/*
 * Booster kinds, with none as the zero default and avatar at 4.
 */
namespace Game.Store {
    public enum BoosterTypes {
        none,
        hero,
        gear,
        currency,
        avatar
    }
}
