/*
 * Click callback for list items. It extends IEventSystemHandler, so Unity's event system can
 * dispatch it, and it receives the item object, its data and the owning list view.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace GameGUI.ListView {
    public interface IItemClickedListener : IEventSystemHandler {
        void onItemClicked(
            GameObject itemGameObject, object itemData, ItemsListView handlerListView
        );
    }
}
