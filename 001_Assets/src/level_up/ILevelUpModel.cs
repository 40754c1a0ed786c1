/*
 * Declares one lookup that returns the UnlockItemInfo list for a given level.
 */
using System.Collections.Generic;

namespace GameGUI.Windows.LevelUp
{
    public interface ILevelUpModel
    {
        List<UnlockItemInfo> unlockNames(int level);
    }
}
