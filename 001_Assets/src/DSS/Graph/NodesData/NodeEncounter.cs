/*
 * Encounter node data. It derives from NodeQuestStartable, so the base copy constructor also
 * carries initial_quest. It holds difficulty, level, troop and autolevel settings, along with the
 * arena, level rewards and counters. Cloning builds new lists for factions, overrides, level
 * rewards and counters, while the other copied values are assigned directly.
 */
using System.Collections.Generic;
using Core;
using Game;
using Game.Battle;
using Game.Quest;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeEncounter : NodeQuestStartable {
		public const string NodeType = "encounter";
		public bool isExtraEncounter = false;
		public bool isHardMode = false;
		public bool dontHideOnFinish = false;
		public int difficulty;
		public List<string> factions = new List<string>();
		public int max_level;
		public int turn_limit;
		public int troop_size;
		public bool isAutolevel;
		public bool growing_difficulty;

		public float coef_of_variation = 1f;

		public float coef_of_scale = 1f;

		/// <summary>
		/// Float pair whose min and max both default to 1.
		/// </summary>
		public class RndTeamGenerate {
			public float min = 1f;
			public float max = 1f;
		}

		public RndTeamGenerate rnd_team_generate = new RndTeamGenerate();

		public int autolevelOffset;

		/// <summary>
		/// Level and weight pair; the copy constructor rebuilds each entry from these two values.
		/// </summary>
		public class AutolevelOverride {
			public int level;
			public float weight;
		}

		public int autobattle_price = 0;

		/// <summary>
		/// The @ prefix lets the C# keyword override serve as the field name.
		/// </summary>
		public List<AutolevelOverride> @override = new List<AutolevelOverride>();

		public BattleArena battleArena;

		public bool battle_modifiers_available = true;

		public float autolevelMultiplier = 1f;

		public List<Loot> level_rewards = new List<Loot>();

		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();

		public NodeEncounter() {
			nodeType = NodeType;
		}

		public NodeEncounter(NodeEncounter nodeEncounter) : base(nodeEncounter) {
			nodeType = NodeType;

			difficulty = nodeEncounter.difficulty;
			// New list over the same strings; strings are immutable, so sharing them does not tie
			// source and copy together.
			factions = new List<string>(nodeEncounter.factions);
			max_level = nodeEncounter.max_level;
			turn_limit = nodeEncounter.turn_limit;
			troop_size = nodeEncounter.troop_size;
			growing_difficulty = nodeEncounter.growing_difficulty;
			isHardMode = nodeEncounter.isHardMode;
			isAutolevel = nodeEncounter.isAutolevel;
			autolevelOffset = nodeEncounter.autolevelOffset;
			autolevelMultiplier = nodeEncounter.autolevelMultiplier;
			battleArena = nodeEncounter.battleArena;
			autobattle_price = nodeEncounter.autobattle_price;
			@override = nodeEncounter.@override.ConvertAll(x => new AutolevelOverride { level = x.level, weight = x.weight });

			level_rewards = nodeEncounter.level_rewards.ConvertAll(x => new Loot(x));
			counters = nodeEncounter.counters.ConvertAll(x => new VisualNodeCounter(x));
		    battle_modifiers_available = nodeEncounter.battle_modifiers_available;
		    
		}

		public override object Clone() {
			return new NodeEncounter(this);
		}
	}
}
