/*
 * Hold callbacks for list items, split into a hold call and a hold-cancel call. Each passes the
 * item object, its data and the owning list view.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace GameGUI.ListView {
    public interface IItemHeldListener : IEventSystemHandler {
        void onItemHeld(
            GameObject itemGameObject, object itemData, ItemsListView handlerListView
        );

        void onItemHeldCancel(
            GameObject itemGameObject, object itemData, ItemsListView handlerListView
        );
    }
}
