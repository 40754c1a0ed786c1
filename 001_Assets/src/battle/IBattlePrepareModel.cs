/*
 * Declares the battle preparation model. It holds the team, inventory and enemy list models and
 * changes the team through swapHeroes and removeTeamHero. It also reports a difficulty result and
 * tactics and battle flags. saveChanges takes a completion callback.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Battle;

namespace GameGUI.Windows
{
    public interface IBattlePrepareModel : IServerModel
    {
        event Action onHeroStaminaSkipped;
        event Action onHeroesChanged;
        
        /// <summary>
        /// These three models have, in order, the parameter types that IBattlePrepareView.setModels
        /// takes.
        /// </summary>
        ListView.ItemsListViewEventModel<PlayerHero> teamHeroesModel { get; }
        ListView.ItemsListViewEventModel<PlayerHero> inventoryHeroesModel { get; }
        ListView.ItemsListViewModel<GOHero> enemiesHeroesModel { get; }

        void updateEnemies(IEnumerable<GOHero> enemies);

        /// <summary>
        /// Its two string parameters match IBattlePrepareView.onHeroesSwap, and removeTeamHero's
        /// single string matches onHeroRemove. The view events can therefore be wired straight to
        /// these methods.
        /// </summary>
        void swapHeroes(string inTeamHeroId, string inAvailableHeroId);

        void removeTeamHero(string inTeamHeroId);

        BattleDifficultyResult getDifficulty();

        bool isTacticsEnabled { get; }
        bool isBattleEnabled { get;}
        
        void saveChanges(Action onComplete);
    }
}
