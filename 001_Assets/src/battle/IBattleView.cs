/*
 * Declares the battle info dialog. The caller sets title color, fight button state, battle type,
 * rewards, enemies and a captain, and the view raises onAttack.
 */
using System;
using Data.GameObjects;
using Game;
using UnityEngine;

namespace GameGUI.Windows
{
    public interface IBattleView : ILockableView, IGUIDialog
    {
        event Action onAttack;
        Color titleColor { set; }

        bool fightButtonActive { set; }

        void battleType(string type, string id);

        /// <summary>
        /// rewardAdditional defaults to null, so callers with a single reward may omit it.
        /// </summary>
        void setRewards(Game.Auxiliary.RecompenseHelper rewards, Game.Auxiliary.RecompenseHelper rewardAdditional = null);

        void setEnemies(GOHero[] enemies);

        void setCaptainVisible(bool visible);

        /// <summary>
        /// One overload takes only the user id. The other also takes an avatar Sprite, name,
        /// ProfileStatus, a long last online value and a locked flag.
        /// </summary>
        void setCaptain(long userId);

        void setCaptain(long userId, Sprite avatarName, string userName, ProfileStatus status, long last_online,
            bool locked);
    }
}
