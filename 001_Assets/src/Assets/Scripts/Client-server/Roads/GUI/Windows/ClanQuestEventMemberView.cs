/*
 * Creates the rows of the clan event member list. Each new EventMemberItem gets the clan flag and
 * the current player's id, and is recorded in userElements.
 */
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using UnityEngine;

namespace GameGUI.Windows
{
    public class EventMemberView : UserView<EventMemberItem, EventMemberInfo>
    {
        public bool isMyClan;
        bool _isPlayerAdminRole;
        Carousel<GOClanMember> _carousel;

        public override ICarouselItem<EventMemberInfo> Create(RectTransform parent)
        {
            var view = userPrefab.gameObject.InstantiateInParent<EventMemberItem>(parent);
            view.isMyClan = isMyClan;
            view.SetEnvironment(_playerState.instance.id);
            userElements.Add(view);

            return view;
        }
    }
}
