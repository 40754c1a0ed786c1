/*
 * Chest node holding rewards, counters and a VIP multiplier type. Its copy constructor rebuilds
 * the rewards and counters lists through the Loot and VisualNodeCounter copy constructors, so a
 * clone shares no list or element with its source.
 */
using System.Collections.Generic;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeChest : Node {
		public const string NodeType = "chest";
		public List<Loot> rewards = new List<Loot>();
		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();
	    public string vip_multiplier_type;

        public NodeChest() {
			nodeType = NodeType;
		}

		public NodeChest(NodeChest nodeChest) : base(nodeChest) {
			nodeType = NodeType;

			rewards = nodeChest.rewards.ConvertAll(x => new Loot(x));
			counters = nodeChest.counters.ConvertAll(x => new VisualNodeCounter(x));
            vip_multiplier_type = nodeChest.vip_multiplier_type;
        }

		public override object Clone() {
			return new NodeChest(this);
		}
	}
}
