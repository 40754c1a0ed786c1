/*
 * Stash management dialog with one ClanStashItem per clan rank: leader, first assistant, officer
 * and member. The presenter calls setStashItemsParams to give each item its rank's min/max limits
 * from the player's clan stash settings, its current share, the rank's member count and the total
 * stash value. Pressing Apply raises onApplyClick with the four items' current stashValue in that
 * rank order. The Apply button is shown only when the player's rights allow changing the stash.
 */
using Core;
using Data;
using Data.GameObjects.Clan;
using Data.Settings;
using GameGUI.Notification;
using GameGUI.Windows.Clan;
using Platform;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class ManageStashView : ClanStashWindow
    {
        [SerializeField]
        private ClanStashItem leader;
        [SerializeField]
        private ClanStashItem first_assistant;
        [SerializeField]
        private ClanStashItem officier;
        [SerializeField]
        private ClanStashItem member;
        [SerializeField]
        private Button apply;

        public event Action<float, float, float, float> onApplyClick;

        protected override void Start()
        {
            base.Start();
            // The listener is attached in Start, so Apply does nothing before Start runs.
            // Visibility is decided here once and does not follow later changes to the player's
            // rights.
            apply.onClick.AddListener(applyChanges);
            apply.gameObject.SetActive(ClanGOHelper.PlayerRights.canChangeStash);
        }

        /// <summary>
        /// All four ranks must be present as keys in currentValues and clanCount, and in the stash
        /// limits keyed by the rank's enum name. The same stashValue goes to every item.
        /// </summary>
        public void setStashItemsParams(Dictionary<ClanMemberRank, float> currentValues,
            int stashValue)
        {
            var limits = ClanGOHelper.playerClanData.stash.limits;
            var clanCount = ClanGOHelper.playerClanCount;
            leader.setStashData(limits[ClanMemberRank.clan_leader.ToString()].min,
                limits[ClanMemberRank.clan_leader.ToString()].max,
                currentValues[ClanMemberRank.clan_leader], clanCount[ClanMemberRank.clan_leader], stashValue);
            first_assistant.setStashData(limits[ClanMemberRank.clan_first_assistant.ToString()].min,
                limits[ClanMemberRank.clan_first_assistant.ToString()].max,
                currentValues[ClanMemberRank.clan_first_assistant], clanCount[ClanMemberRank.clan_first_assistant], stashValue);
            officier.setStashData(limits[ClanMemberRank.clan_officer.ToString()].min,
                limits[ClanMemberRank.clan_officer.ToString()].max,
                currentValues[ClanMemberRank.clan_officer], clanCount[ClanMemberRank.clan_officer], stashValue);
            member.setStashData(limits[ClanMemberRank.clan_member.ToString()].min,
                limits[ClanMemberRank.clan_member.ToString()].max,
                currentValues[ClanMemberRank.clan_member], clanCount[ClanMemberRank.clan_member], stashValue);
        }

        /// <summary>
        /// The argument order (leader, first assistant, officer, member) matches
        /// ClanStashPresenter.applyChanges. Nothing is raised when no listener is attached.
        /// </summary>
        private void applyChanges()
        {
            if (onApplyClick != null)
            {
                onApplyClick(leader.stashValue, first_assistant.stashValue, officier.stashValue, member.stashValue);
            }
        }
    }
}
