/*
 * Player search list that tracks, by user id in _lastActiveElement, the row whose context menu was
 * last opened. Rows report openings through activateContext, and an invite or a full update closes
 * the tracked row through deactivateLastContext.
 */
using UnityEngine;
using GameGUI.Windows.Clan;
using System;

namespace GameGUI.Windows
{
    public class PlayerListView : ClanListView<Data.GameObjects.GOUserInfoWrapper, PlayerSearchElement>
    {
        public event Action<string> onInvitePlayerClick;

        bool _isPlayerAdminRole;

        string _lastActiveElement;

        protected override void onUpdate()
        {
            base.onUpdate();
            deactivateLastContext();
        }

        protected override void initElement(PlayerSearchElement element)
        {

            element.SetEnvironment(activateContext, deactivateLastContext, _playerState.instance.id);
            
            element.onInviteClick += (id) =>
             {
                 if (onInvitePlayerClick != null)
                     onInvitePlayerClick(id);

                 deactivateLastContext();
             };            
        }

        void activateContext(string userId)
        {
            // Opening the tracked row again closes it and leaves nothing tracked; opening another
            // row closes the old one and records the new id.
            bool isSame = _lastActiveElement == userId;
            if (!string.IsNullOrEmpty(_lastActiveElement))
                deactivateLastContext();

            if (!isSame)
                _lastActiveElement = userId;
        }

        void deactivateLastContext()
        {
            // If no row in _items has that id, _lastActiveElement is kept unchanged.
            PlayerSearchElement element = _items.Find(x => x.user_id == _lastActiveElement);
            if (element != null)
            {
                _lastActiveElement = string.Empty;
                element.closeSubMenu();
            }
        }
    }
}
