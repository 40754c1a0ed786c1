/*
 * Fills a clan join request row. When the row has a context, it wires accept and reject to raise
 * onStatusChangeClick with the request id, not the user id, plus the choice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects.Clan;

namespace GameGUI.Windows.Clan
{
    // Заявка на вступление: принять (пока в клане есть место) или отклонить
    public class RequestElement : ClanPersonElement<GOClanRequest>
    {
        public event Action<string, bool> onStatusChangeClick;

        [SerializeField] Button accept;
        [SerializeField] Button reject;

        private string _requestId;

        public override void SetData(GOClanRequest data)
        {
            base.SetData(data);
            id = data.user.id;
            _requestId = data.requestInfo.id;
            setUserInfo(data.user);
            if (context == null) return;

            // Accept is disabled while data.isLock is set, and reject stays usable.
            accept.interactable = !data.isLock;
            // Clearing first stops a refilled row from stacking handlers and reporting one click
            // several times.
            accept.onClick.RemoveAllListeners();
            accept.onClick.AddListener(() => changeStatus(true));
            reject.onClick.RemoveAllListeners();
            reject.onClick.AddListener(() => changeStatus(false));
        }

        private void changeStatus(bool isAccept)
        {
            if (onStatusChangeClick != null)
                onStatusChangeClick(_requestId, isAccept);
        }
    }
}
