/*
 * Creates rows for the clan join-request list, each wired with the context-menu callbacks and the
 * local player's id. Their accept or decline clicks are passed on through onStatusChange.
 */
using System;

using UnityEngine;

using GameGUI;
using Data.GameObjects.Clan;

// Class definition
namespace GameGUI.Windows.Clan
{
    // Список заявок на вступление в клан: принять или отклонить
    public class RequestView : UserView<RequestElement, GOClanRequest>
    {
        public event Action<string, bool> onStatusChange;

        public override ICarouselItem<GOClanRequest> Create(RectTransform parent)
        {
            var requestElement = userPrefab.gameObject.InstantiateInParent<RequestElement>(parent);
            requestElement.SetEnvironment(activateContext, deactivateLastContext, _playerState.instance.id);
            requestElement.onStatusChangeClick += (string requestId, bool isAccept) => {
                if (onStatusChange != null)
                    onStatusChange(requestId, isAccept);
                // The context menu closes after forwarding even when no one listens to
                // onStatusChange.
                deactivateLastContext();
            };
            userElements.Add(requestElement);
            return requestElement;
        }
    }
}
