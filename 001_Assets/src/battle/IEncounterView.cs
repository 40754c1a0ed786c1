/*
 * Declares the encounter dialog. The caller sets title, description, fight button state, progress,
 * rewards, enemies, a cooldown and hard mode, and the view raises onAttack.
 */
using System;
using Data.GameObjects;
using Game;
using Game.Mission;

namespace GameGUI.Windows
{
    public interface IEncounterView : ILockableView, IGUIDialog
    {
        string title { set; }
        string description { set; }
        event Action onAttack;
        bool fightButtonActive { set; }

        void setProgress(Progress progress);
        void setRewards(Game.Auxiliary.RecompenseHelper rewards);
        void setEnemies(GOHero[] enemies);
        /// <summary>
        /// The remaining time is a long, while the cooldown length is an int.
        /// </summary>
        void setCooldownTimer(long cooldownRemainTime, int cooldown);

        void setHardModeView();
    }
}
