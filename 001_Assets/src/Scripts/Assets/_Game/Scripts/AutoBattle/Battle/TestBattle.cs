/*
 * Describes a test battle that can be edited in the Unity inspector. The component exposes one
 * BattleSettings object, which holds a turn limit, a hard-mode flag, an arena name, an attack
 * probability, a modification string, and two HeroData lists for allies and enemies. Each list
 * starts with three default heroes. Each hero holds a name, a level, enhance and gear levels, and
 * gear, gem and skillbook lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Data.GameObjects;
using Data.Battle;


namespace Game.Battle
{
    public class TestBattle : MonoBehaviour
    {
        [System.Serializable]
        public class HeroData
        {
            public string heroName = "None";
            public int heroLevel = 1;
            public List<GearData> gear = new List<GearData>() {  };
            public List<GearData> gems = new List<GearData>() {  };
            public List<GearData> skillbooks = new List<GearData>() {  };
            public int heroEnhanceLevel = 0;
            public int gearLevel = 0;
            
            public HeroData()
            {

            }
        }
        [System.Serializable]
        public class BattleSettings
        {
            public int turnsLimit = 0;
            public bool isHardMode = false;
            /// <summary>
            /// The arena is stored as the enum member's name string, so it defaults to the text
            /// "Beach" rather than the enum value itself.
            /// </summary>
            public string arena = BattleArena.Beach.ToString();
            public int attackProbability = 25;
            public string modification = "none";
            public List<HeroData> allies = new List<HeroData>()
            {
                new HeroData(),
                new HeroData(),
                new HeroData()
            };
            public List<HeroData> enemies = new List<HeroData>()
            {
                new HeroData(),
                new HeroData(),
                new HeroData(),
            };
            
            public BattleSettings()
            {

            }
        }

        public BattleSettings battleSettings;
    }
}
