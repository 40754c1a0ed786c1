/*
 * Double-click callback for list items. It extends IEventSystemHandler so Unity's event system can
 * route it, and it passes the same three arguments as the click callback.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace GameGUI.ListView {
    public interface IItemDoubleClickedListener : IEventSystemHandler {
        void onItemDoubleClicked(
            GameObject itemGameObject, object itemData, ItemsListView handlerListView
       );
    }
}
