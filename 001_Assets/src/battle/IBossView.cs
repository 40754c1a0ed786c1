/*
 * Declares the boss view. It raises attack, activate, claim and stat events. The caller drives
 * rewards, enemies, button states, overall and player progress, timers, raid duration, boss title
 * and colors. It extends ILockableView but not IGUIDialog, and it exposes its MonoBehaviour.
 */
using System;
using Data.GameObjects;
using UnityEngine;

namespace GameGUI.Windows
{
    public interface IBossView : ILockableView
    {
        MonoBehaviour monoBehaviour { get; }
        event Action onAttack;
        event Action onActivate;
        event Action onClaim;
        event Action onStat;

        void setRewards(bool clanRewardVisible, bool clanShareRewardVisible, bool isShowFailDescription, int clanReward, int playerReward);

        void setEnemies(GOHero[] enemies);

        /// <summary>
        /// Takes four independent flags, one per button: fight, activate, claim and continue.
        /// </summary>
        void updateButtons(bool fightButton, bool activateButton, bool claimButton, bool continueButton);

        /// <summary>
        /// Sets current and max for the overall progress plus a player value in the same call.
        /// </summary>
        void setProgress(int current, int max, int player);

        void setPlayerProgress(int value, bool withTemplate, int attackCount);

        /// <summary>
        /// Toggles overall and player progress visibility separately.
        /// </summary>
        void progressVisible(bool isGeneralProgressVisible, bool isPlayerProgressVisible);

        /// <summary>
        /// Takes a long duration, whereas setRaidDuration takes an int.
        /// </summary>
        void setTimer(long duration);

        void setWaitForActivateVisible(bool isVisible);

        void setRaidDuration(int duration);

        void setBoss(string bossName, string regionName, bool isSubstring);

        void setProgressColor(Color color, Color colorAdditional);

        void setBackColor(Color color);

        /// <summary>
        /// Takes the remaining time and the full cooldown duration, both as longs.
        /// </summary>
        void setCooldownTimer(long cooldownRemainTime, long cooldownDuration);
    }
}
