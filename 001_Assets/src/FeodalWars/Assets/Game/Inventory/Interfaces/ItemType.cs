/*
 * Inventory item categories, named in lowercase, such as ship and buff.
 */
namespace Game.Inventory {

    public enum ItemType {
        ship,
        buff,
        booster,
        igrade,
        iexp,
        gem_and_books
    }
}
