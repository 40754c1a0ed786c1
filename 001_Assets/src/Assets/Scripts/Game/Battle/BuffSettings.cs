/*
 * Groups named float buff values for the player, for enemies and for one named faction.
 */
using System.Collections.Generic;

namespace Game.Battle
{
    public struct BuffSettings
    {
        public Dictionary<string, float> playerBuffs { get; set; }
        public Dictionary<string, float> enemiesBuffs { get; set; }
        public string faction { get; set; }
        public Dictionary<string, float> factionBuffs { get; set; }
    }
}
