/*
 * Builds the rows of the candidates list. Each new row is created under the given parent, handed
 * the shared context callbacks and the player's id, and added to userElements. An invite click on
 * a row is forwarded through onInviteUser, and then the open context is closed.
 */
using System;

using UnityEngine;

using GameGUI;
using Data.GameObjects.Clan;

// Class definition
namespace GameGUI.Windows.Clan
{
    public class CandidatesView : UserView<CandidateElement, GOClanCandidates>
    {
        public event Action<string> onInviteUser;

        public override ICarouselItem<GOClanCandidates> Create(RectTransform parent)
        {
            var clanRequestElement = userPrefab.gameObject.InstantiateInParent<CandidateElement>(parent);
            clanRequestElement.SetEnvironment(activateContext, deactivateLastContext, _playerState.instance.id);
            clanRequestElement.onInviteClick += (string id) => {
                if (onInviteUser != null)
                    onInviteUser(id);
                deactivateLastContext();
            };
            userElements.Add(clanRequestElement);
            return clanRequestElement;
        }
    }
}
