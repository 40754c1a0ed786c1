/*
 * One player row in the search list with an invite entry in its context menu. SetData stores the
 * id, fills the user info and decides whether the context menu is shown. The menu needs the
 * player's invite right and an invite reason other than none, and the invite item is locked with a
 * tooltip unless the reason is canInvite. Clicking the invite item raises onInviteClick with this
 * row's id.
 */
using UnityEngine;
using Data.GameObjects;
using Data.GameObjects.Clan;
using System;

namespace GameGUI.Windows.Clan
{
    public class PlayerSearchElement : PersonElement<GOUserInfoWrapper>
    {
        [SerializeField]
        Widgets.LockableButton inviteMenuItem;
        
        public event Action<string> onInviteClick;

        LazyInjection<IClanModel> _clanModel = new LazyInjection<IClanModel>();

        public override void Start()
        {
            base.Start();

            //for synchronize class data - if client to call Start before than current code (... base.Start())
            if (context == null)
                return;

            // Subscribing only when context exists matches the early return in OnDestroy, so
            // subscribe and unsubscribe stay paired.
            if (inviteMenuItem != null)
            {                
                inviteMenuItem.onClick += invite;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            //for synchronize class data
            if(context == null)
                    return;

            if (inviteMenuItem != null)
            {
                inviteMenuItem.onClick -= invite;
            }
        }

        public override void SetData(GOUserInfoWrapper data)
        {
            base.SetData(data);

            id = data.id;
            setUserInfo(data);
            updateContextVisible();
            setCustomback();
        }

        void updateContextVisible()
        {
            bool haveContext = ClanGOHelper.PlayerRights.canInviteToClan;
            InviteReason reason = InviteReason.none;
            if (haveContext)
            {
                reason = _clanModel.instance.getInviteReason(id);
                if(reason == InviteReason.none)
                    haveContext = false;
            }

            if (haveContext)
            {
                if (reason != InviteReason.canInvite)
                {
                    // For youngUser the required invite level is passed as the tooltip argument;
                    // every other reason passes null.
                    inviteMenuItem.lockContextMenu(reason.getToolTipKey(), reason == InviteReason.youngUser ? ClanGOHelper.playerClanData.settings.req_level_invite : (object)null);
                }
                else
                {
                    inviteMenuItem.unlockContextMenu();
                }

                contextClickable = true;
                inviteMenuItem.gameObject.SetActive(true);
                setContextVisible(true);
            }
            else if (line != null)
            {                
                // With no invite context and line present, the menu is hidden and clicks are
                // disabled; with line null nothing changes here.
                contextClickable = false;
                inviteMenuItem.gameObject.SetActive(false);
                setContextVisible(false);
            }
        }

        void invite()
        {
            if (onInviteClick != null)
                onInviteClick(id);
        }
    }
}
