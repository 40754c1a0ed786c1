using Game.Battle;
using LightJson;
using System.Collections.Generic;

namespace Data.Server.Battle
{
    public class SMExtendedParams
    {
        public Dictionary<string, int> counters;
    } 
}
