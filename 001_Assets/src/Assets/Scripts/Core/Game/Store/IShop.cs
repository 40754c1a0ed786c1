/*
 * Contract for a store item that builds itself from the data of one StoreEntry.
 */
namespace Game.Store
{
    public interface IShopItem
    {
        void generateItem(StoreEntry data);
    }
}
