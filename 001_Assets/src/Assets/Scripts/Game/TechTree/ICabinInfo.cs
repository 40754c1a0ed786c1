/*
 * Cabin info view contract: it sets a cabin name by id, shows buff info with an update time, and
 * raises onCabinClick with a string.
 */
using Game.Auxiliary;
using System;

namespace Game.TechTree {
    public interface ICabinInfo {
        event Action<string> onCabinClick;

        void setCabinName(string cabinId);
        void setBuffInfo(TechTreeBuffWrapper techTreeBuff, long updateTime);
    }
}
