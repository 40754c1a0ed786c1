/*
 * Creates clan log rows for the scrolling list. Each new row gets the isMyClan flag and the
 * current player's id, and is recorded in userElements.
 */
using Data.GameObjects.Clan;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
    public class ClanLogView : UserView<ClanLogElement,GOClanLog>
    {
        public bool isMyClan;
        private bool _isPlayerAdminRole;
        private Carousel<ClanLogElement> _carousel;

        public override ICarouselItem<GOClanLog> Create(RectTransform parent)
        {
            var clanLogElement = userPrefab.gameObject.InstantiateInParent<ClanLogElement>(parent, false);
            clanLogElement.isMyClan = isMyClan;
            clanLogElement.SetEnvironment(_playerState.instance.id);
            userElements.Add(clanLogElement);
            
            return clanLogElement;
        } 
    }
}
