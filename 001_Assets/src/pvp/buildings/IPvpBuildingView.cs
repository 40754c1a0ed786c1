/*
 * Declares the PvP building dialog. The caller sets ids, progress values and text, visibility
 * flags, rewards, troops, the top list and attack statistics. It reads back claimButtonPosition
 * and some flags. It declares no events.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using UnityEngine;

namespace GameGUI.Windows.PVPBuilding
{
    public interface IPvPBuildingView : ILockableView, IGUIDialog
    {
        /// <summary>
        /// buildingObjectId is read and written, while buildingId is set-only.
        /// </summary>
        string buildingObjectId { get; set; }
        string buildingId { set; }
        int progressMax { set; }
        int progressValue { set; }
        string progressBarText { set; }
        bool ownerProfileVisible { set; }
        bool attackButtonVisibility { set; }
        /// <summary>
        /// The claim, closed and locked flags have getters; the other visibility flags are
        /// set-only.
        /// </summary>
        bool claimButtonVisibility { get; set; }
        bool closedButtonVisibility { get; set; }
        bool lockedButtonVisibility { get; set; }
        bool progressTextVisibility { set; }
        bool progressVisibility { set; }
        bool showStatButtonVisibility { set; }
        Vector3 claimButtonPosition { get; }

        /// <summary>
        /// Takes a BattleTypeCapture, the enum IBattlePrepareView.setBattleButtonText also uses.
        /// </summary>
        void changeFightButtonTitle(BattleTypeCapture battleType);
        void setTitle(string titleBuildingId);
        /// <summary>
        /// Takes owner and reward flags, a string and a ProfileId.
        /// </summary>
        void setOwnerProfile(bool isOwner, bool hasReward, string messageId, ProfileId profile);
        void setRewards(RecompenseHelper rewards, RecompenseHelper rewardsAdditional);
        void setTroopList(IList<GOHero> heroes);
        void setTopList(IList<ProfileBase> top);
        /// <summary>
        /// Captures and attacks are separate ints.
        /// </summary>
        void setAttackStatistics(int captures, int attacks);
        void updateName(bool isOwner, bool isLocked);
        void updateCurrencyVisible();
    }
}
