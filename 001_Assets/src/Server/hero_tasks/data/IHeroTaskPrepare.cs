/*
 * Declares the hero task preparation dialog. It raises add, remove and attack events, shows a
 * HeroTaskWrapper through update and exposes the one it holds through wrapper. It also binds the
 * three list models passed to setModels.
 */
using System;
using Data.GameObjects;
using Data.Server;

namespace GameGUI.Windows.HeroTask
{
    public interface  IHeroTaskPrepare : IGUIDialog, ILockableView
    {
        event Action<string> onHeroAdd;
        event Action<string> onHeroRemove;
        event Action onAttack;

        BattlePrepareWindow.Tabs currentTab { get; set; }
        HeroTaskWrapper wrapper { get; }
        
        void update(HeroTaskWrapper data);
        
        /// <summary>
        /// The team and inventory parameters have the same types as
        /// IBattlePrepareModel.teamHeroesModel and inventoryHeroesModel.
        /// </summary>
        void setModels(ListView.ItemsListViewModel<HeroRequirement> requirementViewModel,
            ListView.ItemsListViewEventModel<PlayerHero> team,
            ListView.ItemsListViewEventModel<PlayerHero> inventory);
    }
}
