/*
 * A clan candidate row that adds an invite button to the shared person element and raises
 * onInviteClick with the candidate's user id. The button is wired and locked or unlocked only when
 * a context is present. It is locked with the "clan_in_war" tooltip when either the player's clan
 * or the candidate's clan is at war.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects.Clan;
using GameGUI.Widgets;

namespace GameGUI.Windows.Clan
{
    public class CandidateElement : ClanPersonElement<GOClanCandidates>
    {
        public event Action<string>     onInviteClick;

        [SerializeField] LockableButton invite;

        public override void Start()
        {
            base.Start();
            // Without a context the invite button gets no click handler, so the row cannot raise
            // onInviteClick.
            if(context == null) return;
            if (invite != null)
            {
                invite.onClick += inviteUser;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (invite != null)
            {
                invite.onClick -= inviteUser;
            }
        }

        /// <summary>
        /// A candidate whose user data is null is ignored completely, so the row keeps whatever it
        /// showed before.
        /// </summary>
        public override void SetData(GOClanCandidates data)
        {
            if (data.user.data != null)
            {
                base.SetData(data);
                id = data.user.id;
                setUserInfo(data.user);
                if (context != null)
                {
                    // && binds tighter than ||, so this reads: own clan at war, or the candidate
                    // has a clan and that clan is at war.
                    if (ClanGOHelper.isClanInWar || data.user.data.clan != null && data.user.data.clan.on_war)
                    {
                        invite.lockContextMenu("clan_in_war", null);
                    }
                    else
                    {
                        invite.unlockContextMenu();
                    }
                }
            }
        }

        private void inviteUser()
        {
            if (onInviteClick != null)
                onInviteClick(id);
        }
    }
}
