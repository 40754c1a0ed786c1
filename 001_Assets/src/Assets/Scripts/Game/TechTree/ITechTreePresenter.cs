/*
 * Presenter contract that refreshes the upgrade window for a buff name on a given tech tree, with
 * a locked flag.
 */
namespace Game.TechTree {
    public interface ITechTreePresenter {
        void updateUpgradeWindow(
            string buff_name, Data.GameObjects.GOTechTree techTree, bool isLocked
        );
    }
}
