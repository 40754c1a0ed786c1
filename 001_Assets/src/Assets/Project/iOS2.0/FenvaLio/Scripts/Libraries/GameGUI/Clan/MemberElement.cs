/*
 * Fills one clan member row from GOClanMember: user info, the localized rank and, when the row has
 * a context menu, rank-up, rank-down and remove buttons shown according to the player's clan
 * rights. Clicks are not handled here. They raise onChangeRankClick with the member id, the rank
 * at fill time and the direction, or onDeleteMemberClick with the id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects.Clan;

namespace GameGUI.Windows.Clan
{
    // Член клана: ранг; в контекстном меню по правам игрока - повысить, понизить, исключить (себя - выйти из клана)
    public class MemberElement : ClanPersonElement<GOClanMember>
    {
        public event Action<string>                        onDeleteMemberClick;
        public event Action<string, ClanMemberRank, bool>  onChangeRankClick;

        [SerializeField] TextMeshProUGUI rank;
        [SerializeField] Button rankUp;
        [SerializeField] Button rankDown;
        [SerializeField] Button delete;

        public override void SetData(GOClanMember data)
        {
            base.SetData(data);
            id = data.user.id;
            setUserInfo(data.user);
            setCustomback();

            var memberRank = data.memberInfo.rank;
            if (rank != null)
            {
                guiLocalized.translate(memberRank.ToString(), rank);
            }
            // Without a context menu the row only shows data, and its buttons and listeners are
            // left as they were.
            if (context == null) return;

            bool isPlayer = id == playerId;
            bool canUp = isMyClan && !isPlayer && canPromote(memberRank);
            bool canDown = isMyClan && !isPlayer && canReduce(memberRank);
            // In the player's own clan the player can always remove themselves. Anyone else needs
            // to be a non-leader, and the player needs the remove-all-but-leader right. && binds
            // tighter than ||, so the rights check pairs only with the leader check.
            bool canDelete = isMyClan && (isPlayer || memberRank != ClanMemberRank.clan_leader && ClanGOHelper.PlayerRights.canRemoveAllButTheLeader);

            rankUp.gameObject.SetActive(canUp);
            rankDown.gameObject.SetActive(canDown);
            delete.gameObject.SetActive(canDelete);
            setContextVisible(canUp || canDown || canDelete);

            // Listeners are cleared before adding, so a row filled again by SetData fires each
            // click once, not once per fill.
            rankUp.onClick.RemoveAllListeners();
            // The rank captured here is the rank at fill time, and it is what gets reported on
            // click.
            rankUp.onClick.AddListener(() => changeRank(memberRank, true));
            rankDown.onClick.RemoveAllListeners();
            rankDown.onClick.AddListener(() => changeRank(memberRank, false));
            delete.onClick.RemoveAllListeners();
            delete.onClick.AddListener(() =>
            {
                if (onDeleteMemberClick != null)
                    onDeleteMemberClick(id);
            });
        }

        private void changeRank(ClanMemberRank currentRank, bool isUp)
        {
            if (onChangeRankClick != null)
                onChangeRankClick(id, currentRank, isUp);
        }

        // член -> офицер -> первый помощник -> лидер
        private static bool canPromote(ClanMemberRank memberRank)
        {
            // Each rank needs the right for the next rank up (member to officer to first assistant
            // to leader). The leader and any other rank give false.
            switch (memberRank)
            {
                case ClanMemberRank.clan_member:
                    return ClanGOHelper.PlayerRights.canPromoteToOfficer;
                case ClanMemberRank.clan_officer:
                    return ClanGOHelper.PlayerRights.canPromoteToAssistant;
                case ClanMemberRank.clan_first_assistant:
                    return ClanGOHelper.PlayerRights.canPromoteToLeader;
            }
            return false;
        }

        private static bool canReduce(ClanMemberRank memberRank)
        {
            // Only a first assistant or an officer can be demoted; members and the leader cannot.
            switch (memberRank)
            {
                case ClanMemberRank.clan_first_assistant:
                    return ClanGOHelper.PlayerRights.canReduceToOfficer;
                case ClanMemberRank.clan_officer:
                    return ClanGOHelper.PlayerRights.canReduceToMember;
            }
            return false;
        }
    }
}
