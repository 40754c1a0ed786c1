/*
 * Data for a battle node and the holder classes it uses: enemies, loot entries, counters and
 * inventory loot. Each holder has a copy constructor. NodeBattle's copy constructor calls these
 * for every list element, so a cloned battle node gets new lists and new element objects instead
 * of sharing the source's. The NodeProduct attribute on NodeBattle carries the same string that
 * its constructors write to nodeType.
 */
using System;
using System.Collections.Generic;

namespace GraphEditor {
	#region NodeData
	public class EnemyParameters {
		public string name;

		public int level = 1;

		public bool enhance;

		public int enhance_int;

		public List<Data.GameObjects.GearData> gems = new List<Data.GameObjects.GearData>();
		public int gearLevel;
		public Data.GameObjects.GearData skillbook;

		/// <summary>
		/// Static and readonly, so the array reference is fixed and shared by all instances, though
		/// its elements can still be written.
		/// </summary>
		static public readonly string[] gemTypes = new string[] { "none", "gem_dmg", "gem_hp" };
		static public readonly string[] bookTypes = new string[] { "none", "skill_book_01", "skill_book_02", "skill_book_03", "skill_book_04", "skill_book_05" };

		public EnemyParameters() {
        }

        public EnemyParameters(EnemyParameters enemyParameters)
        {
            name = enemyParameters.name;
            level = enemyParameters.level;
			enhance = enemyParameters.enhance;
			enhance_int = enemyParameters.enhance_int;
			gearLevel = enemyParameters.gearLevel;
			// The copy gets a new gems list, but the GearData elements inside it and skillbook are
			// the same objects as in the source.
			gems = new List<Data.GameObjects.GearData>(enemyParameters.gems);
			skillbook = enemyParameters.skillbook;
		}
	}

	public class Loot {
		public string itemName;
		public int count;
		public float chance = 1.0f;
		public string inventoryName;
		public string stashName;

		static public readonly string[] currencyTypes = new string[] { "gold", "premium", "exp", "vip_points", "battle_points", "autobattle_points", "tech_points" };

		static public readonly string[] lootTypes = new string[] { "gold", "premium", "exp", "vip_points", "stash", "stash_apply", "inventory", "inventory_start", "inventory_end", "battle_points", "autobattle_points", "tech_points" };

		public Loot() {

		}

		public Loot(Loot loot) {
			itemName = loot.itemName;
			count = loot.count;
			chance = loot.chance;
			inventoryName = loot.inventoryName;
			stashName = loot.stashName;
		}
	}

    public class VisualNodeCounter
    {
	    public enum CounterEditType { list, manual }

	    public CounterEditType editType = CounterEditType.list;
        public string counterType;
        public int value;

        public VisualNodeCounter()
        {
        }

        public VisualNodeCounter(VisualNodeCounter visualNodeCounter)
        {
            counterType = visualNodeCounter.counterType;
            value = visualNodeCounter.value;
        }
    }

    public class InventoryLoot
    {
        public string inventoryName;
        public int inventoryCount;

        public InventoryLoot()
        {
        }
    }
    #endregion

    [NodeProduct(NodeType)]
	public class NodeBattle : Node {
		public const string NodeType = "battle";
		public int troop_size;
		public int battle_difficulty;
		public List<EnemyParameters> troop = new List<EnemyParameters>();
		public List<Loot> rewards = new List<Loot>();
		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();
		public BattleArena arena;
		public string vip_multiplier_type;

		public string player_avatar;
		public string player_name;

		/// <summary>
		/// Default for nodes made with the parameterless constructor; the copy constructor carries
		/// over whatever value the source holds.
		/// </summary>
		public string battle_modifier = "Random";

		public NodeBattle() {
			nodeType = NodeType;
		}

		/// <summary>
		/// The base constructor copies name, position, nodeType and isInitial, and nodeType is then
		/// set to this class's constant. troop, rewards and counters are rebuilt element by element
		/// through the holder copy constructors, so editing a clone's enemy or loot entry leaves
		/// the source unchanged.
		/// </summary>
		public NodeBattle(NodeBattle nodeBattle) : base(nodeBattle) {
			nodeType = NodeType;

			troop_size = nodeBattle.troop_size;
			battle_difficulty = nodeBattle.battle_difficulty;
			// arena is assigned as is, without building a new BattleArena.
			arena = nodeBattle.arena;

			troop = nodeBattle.troop.ConvertAll(x => new EnemyParameters(x));
			rewards = nodeBattle.rewards.ConvertAll(x => new Loot(x));
			counters = nodeBattle.counters.ConvertAll(x => new VisualNodeCounter(x));
		    vip_multiplier_type = nodeBattle.vip_multiplier_type;

			player_avatar = nodeBattle.player_avatar;
			player_name = nodeBattle.player_name;

			battle_modifier = nodeBattle.battle_modifier;
		}

	    public override object Clone() {
			return new NodeBattle(this);
		}
	}
}
