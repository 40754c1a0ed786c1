/*
 * Creates member rows for the clan member list and passes their delete and rank-change clicks on
 * to this view's own events. Each created element gets the isMyClan flag, the shared context-menu
 * callbacks and the local player's id, and is added to userElements. After a click is forwarded,
 * the open context menu is closed.
 */
using System;

using UnityEngine;

using GameGUI;
using Data.GameObjects.Clan;

// Class definition
namespace GameGUI.Windows.Clan
{
    // Список членов клана: исключение и смена ранга из контекстного меню участника
    public class MemberView : UserView<MemberElement, GOClanMember>
    {
        public bool isMyClan;

        public event Action<string> onDeleteMemberClick;
        public event Action<string, ClanMemberRank, bool> onChangeRankClick;

        public override ICarouselItem<GOClanMember> Create(RectTransform parent)
        {
            var memberElement = userPrefab.gameObject.InstantiateInParent<MemberElement>(parent);
            // isMyClan is copied at creation, so changing it later affects only rows created
            // afterwards.
            memberElement.isMyClan = isMyClan;
            memberElement.SetEnvironment(activateContext, deactivateLastContext, _playerState.instance.id);
            memberElement.onDeleteMemberClick += (string id) => {
                if (onDeleteMemberClick != null)
                    onDeleteMemberClick(id);
                // The menu is closed even when no one subscribes to onDeleteMemberClick.
                deactivateLastContext();
            };
            memberElement.onChangeRankClick += (string id, ClanMemberRank rank, bool isUp) => {
                if (onChangeRankClick != null)
                    onChangeRankClick(id, rank, isUp);
                deactivateLastContext();
            };
            userElements.Add(memberElement);
            return memberElement;
        }
    }
}
