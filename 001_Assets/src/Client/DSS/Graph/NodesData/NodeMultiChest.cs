/*
 * Multi-chest node with a count that defaults to 1, a random seed, chest settings and two Loot
 * lists. Cloning puts every list into a new one with new elements: ChestSetting goes through its
 * own Clone, and Loot and VisualNodeCounter go through their copy constructors.
 */
using System;
using System.Collections.Generic;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeMultiChest : Node {
		public const string NodeType = "multi_chest";
		public int count = 1;
		public int randomSeed;
		public List<ChestSetting> settings = new List<ChestSetting>();
		public List<Loot> rewards = new List<Loot>();
		public List<Loot> inventory = new List<Loot>();
		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();
        public string vip_multiplier_type;

        /// <summary>
        /// Pair of ints; Clone returns a new instance with both values copied.
        /// </summary>
        public class ChestSetting : ICloneable {
			public int value;
			public int count;

			public object Clone() {
				return new ChestSetting() {value = value, count = count};
			}
		}

		public NodeMultiChest() {
			nodeType = NodeType;
		}

		public NodeMultiChest(NodeMultiChest nodeMultiChest) : base(nodeMultiChest) {
			nodeType = NodeType;

			count = nodeMultiChest.count;
			randomSeed = nodeMultiChest.randomSeed;
			settings = new List<ChestSetting>();
			foreach (var chestSetting in nodeMultiChest.settings) {
				// Clone returns object, so the as cast restores the ChestSetting type;
				// ChestSetting.Clone always builds a ChestSetting, so the cast never yields null
				// here.
				settings.Add(chestSetting.Clone() as ChestSetting);
			}

			rewards = nodeMultiChest.rewards.ConvertAll(x => new Loot(x));
			inventory = nodeMultiChest.inventory.ConvertAll(x => new Loot(x));
			counters = nodeMultiChest.counters.ConvertAll(x => new VisualNodeCounter(x));
            vip_multiplier_type = nodeMultiChest.vip_multiplier_type;
        }

		public override object Clone() {
			return new NodeMultiChest(this);
		}
	}
}
