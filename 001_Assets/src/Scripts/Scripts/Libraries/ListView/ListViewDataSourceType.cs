/*
 * Exposes items by index within Count, plus three events, one of which carries an int and an
 * ExtraType.
 */
namespace Controls
{
    public interface IListViewDataSource<ItemType>
    {
        event System.Action OnUpdate;
        event System.Action OnDataUpdate;
        event System.Action<int, ExtraType> OnShowExtraSpace;

        int Count { get; }

        ItemType GetItem(int index);

        void Update();
    }
}
