/*
 * Battle result counters keyed by type, created empty so increments can look up and add keys
 * without a null check first.
 */
using System.Collections.Generic;

namespace Game.Battle
{
    public class BattleResultExtendedParams
    {
        public Dictionary<string, int> counters = new Dictionary<string, int>();
    }
}
