/*
 * Bundles one slot's reward with an optional store product or in-game price.
 */
using Game.Auxiliary;
using Game.Store;

namespace GameGUI.Windows.FactionEvent
{
    public class RewardItemWrapper
    {
        public ProductWrapper? product;
        public RecompenseHelper price;
        public RecompenseHelper reward;
    }
}
