/*
 * Declares the battle preparation dialog. Four events report hero swaps, removals, attack and
 * opening tactics. The caller sets battle and autobattle prices, button visibility, difficulty,
 * timer, buffs, modifier and the three hero list models. It extends IGUIDialog and ILockableView,
 * and close takes a force flag.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Battle;

namespace GameGUI.Windows
{
    public interface IBattlePrepareView : IGUIDialog, ILockableView
    {
        event Action<string, string> onHeroesSwap;
        event Action<string> onHeroRemove;
        event Action onAttack;
        event Action onOpenTactics;
        bool isAutoBattle { get; set; }
        bool isAutoBattleDebug { get; set; }
        /// <summary>
        /// Set-only here, while IHeroTaskPrepare exposes the same BattlePrepareWindow.Tabs property
        /// with a getter as well.
        /// </summary>
        BattlePrepareWindow.Tabs currentTab { set; }
        RecompenseHelper battlePrice { get; set; }
        RecompenseHelper autobattlePrice { get; set; }
        bool tacticsButtonVisibility { get; set; }
        bool battleButtonVisibility { get; set; }
        bool autoBattleButtonVisibility { get; set; }
        void setDifficulty(BattleDifficulty difficulty, int teamWeight, bool instant);
        void setBossDifficulty(string bossName);
        void setTimer(int duration);
        /// <summary>
        /// Bundles price, active state and shown state in one call. This sits alongside the
        /// separate autobattlePrice and autoBattleButtonVisibility properties and hideAutoButton.
        /// </summary>
        void setAutoBattleButton(RecompenseHelper price, bool isActive, bool isShow);
        void setModifier(string modifierName);
        void hideAutoButton();
        /// <summary>
        /// Buffs arrive as two string-to-float maps, one per side, plus a bool named
        /// isEnemyHasHeroes.
        /// </summary>
        void setBuffs(Dictionary<string, float> playerBuffs, Dictionary<string, float> enemyBuffs, bool isEnemyHasHeroes);
        void showTurnsCount(int turnsCount);
        /// <summary>
        /// Takes a BattleTypeCapture, the same enum IPvPBuildingView.changeFightButtonTitle uses.
        /// </summary>
        void setBattleButtonText(BattleTypeCapture type);

        void setHardModeView();
        void setSpecWindow(Game.Battle.BattleType type);
        
        /// <summary>
        /// The parameter types and order match IBattlePrepareModel's teamHeroesModel,
        /// inventoryHeroesModel and enemiesHeroesModel.
        /// </summary>
        void setModels(ListView.ItemsListViewEventModel<PlayerHero> team,
            ListView.ItemsListViewEventModel<PlayerHero> inventory,
            ListView.ItemsListViewModel<GOHero> enemies);

        void close(bool force);

        void setUserTitle(string enemyId, string activityId);
    }
}
