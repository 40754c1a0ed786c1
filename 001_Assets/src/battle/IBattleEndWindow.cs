/*
 * Declares the battle result dialog. The caller sets a title, hero changes, the rewards, the
 * buttons chosen by a BattleEndMode and a spec window for a BattleType. Progress is set through
 * four setters or setNoProgress. The view raises next battle, repeat and claim events and exposes
 * the claim button position.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;

namespace GameGUI.Windows
{
    public interface IBattleEndWindow : IGUIDialog, IGUIView
    {
        string title { set; }
        event Action onNextBattle;
        event Action onRepeat;
        event Action onClaimButton;
        UnityEngine.Vector3 claimButtonPosition { get; }

        void setPlayerHeroes(List<PlayerHeroChange> heroes);
        void setEncounterProgress(int previousLevel, int currentLevel, int maxLevel);
        void setTournamentProgress(int oldPlace, int newPlace, int ratingDiff);
        void setBuildingProgress(int overallTime, int oldTime, int additionalTime);
        void setBossProgress(int initialValue, int currentValue, int maxValue);
        void setNoProgress();
        /// <summary>
        /// Takes a main and an additional RecompenseHelper, the same pair that
        /// IBattleView.setRewards and IPvPBuildingView.setRewards accept.
        /// </summary>
        void setRewards(Game.Auxiliary.RecompenseHelper rewards, Game.Auxiliary.RecompenseHelper rewardsAdditional);
        void setButtons(BattleEndMode battleEndMode);
        void setSpecWindow(Game.Battle.BattleType type);
    }
}
