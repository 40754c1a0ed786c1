/*
 * Extends the list-view model with per-item events: one for an added item with an int, one for an
 * item being removed, and one for a refresh with two objects and an int.
 */
using System;

namespace GameGUI.ListView {
    public interface IItemsListViewEventModel : IItemsListViewModel {

        event Action<object, int> onAdded;
        event Action<object> onRemoving;
        event Action<object, object, int> onRefreshed;
    }
}
