/*
 * Model for editing a defender team. The available heroes and the new team are exposed as event
 * list models, and edits go through remove and swap calls by hero id. getChangePrice returns the
 * price and also sets an isChanged out flag.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using GameGUI.ListView;

namespace GameGUI.Screens
{
    public interface IDefendersScreenModel : IServerModel, IDisposable
    {
        event Action<bool> onDefendersChanged;

        Defenders defenders { get; }
        ItemsListViewEventModel<PlayerHero> availableHeroesModel { get; }
        ItemsListViewEventModel<PlayerHero> newTeamList { get; }

        void defendersChangeTeam(List<string> team);
        void prepareChanges();
        int getStartWeight();
        int getCurrentWeight();
        RecompenseHelper getChangePrice(out bool isChanged);
        void removeHero(string id);
        void swapHero(string heroClickedIdent, string draggingHero);
        void disposeChanges();
    }
}
