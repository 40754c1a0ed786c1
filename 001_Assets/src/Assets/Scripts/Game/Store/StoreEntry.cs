/*
 * Data for one entry in the store: item id, wrapped product, category, spacing and two flags.
 */
namespace Game.Store
{
    public class StoreEntry
    {
        public string itemId;
        public ProductWrapper wrapper;
        public ProductCategory category;
        public float layoutSpacing;
        public bool isAvailableOnStart;
        public bool isRealBuy;
    }
}
