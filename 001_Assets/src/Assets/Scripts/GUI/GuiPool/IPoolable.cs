/*
 * A pair of hooks, OnSpawn and OnUnspawn, that pooled GUI objects implement.
 */
namespace GameGUI.GuiPool {
    public interface IPoolable {
        void OnSpawn();
        void OnUnspawn();
    }
}
