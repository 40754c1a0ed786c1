/*
 * Bundles an event id and its wrapper with a delegate that turns the wrapper into view state, so
 * that state is computed only when asked for.
 */
using System;

namespace GameGUI.Windows.TreasureHunt {
    public class TreasureHuntEventElementInfo {
        public readonly string itemId;
        public readonly TreasureHuntEventWrapper wrapper;
        private Func<TreasureHuntEventWrapper, TreasureHuntEventElementViewInfo> getViewMethod;

        public TreasureHuntEventElementInfo(string itemId, TreasureHuntEventWrapper wrapper, Func<TreasureHuntEventWrapper, TreasureHuntEventElementViewInfo> getViewMethod) {
            this.itemId = itemId;
            this.wrapper = wrapper;
            this.getViewMethod = getViewMethod;
        }

        /// <summary>
        /// Invokes the delegate on every read and caches nothing, so each access returns a new
        /// object built from the current state.
        /// </summary>
        public TreasureHuntEventElementViewInfo viewInfo {
            get {
                return getViewMethod(wrapper);
            }
        }
    }
}
