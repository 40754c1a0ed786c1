/*
 * Carries a map from counter name to integer value; the field has no initializer, so it starts out
 * null.
 */
using Game.Battle;
using System.Collections.Generic;

namespace Data.Server.Battle
{
    public class SMExtendedParams
    {
        public Dictionary<string, int> counters;
    } 
}
