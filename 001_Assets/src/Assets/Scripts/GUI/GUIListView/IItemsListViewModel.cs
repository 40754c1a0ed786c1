/*
 * Contract for list data that is read by index through getItem or as an untyped IList. It also has
 * a count, a refresh that can be forced, and an onRefresh event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameGUI.ListView {
    public interface IItemsListViewModel {

        event Action onRefresh;

        IList currentList { get; }
        int count { get; }

        object getItem(int i);
        void refresh(bool forceUpdate = false);
    }
}
