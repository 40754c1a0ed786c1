/*
 * NPC node whose only data beyond the base fields is a counter list; cloning gives a new list,
 * with each VisualNodeCounter rebuilt by its copy constructor.
 */
using System.Collections.Generic;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeNPC : Node {
		public const string NodeType = "npc";
		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();

		public NodeNPC() {
			nodeType = NodeType;
		}

		public NodeNPC(NodeNPC nodeNPC) : base(nodeNPC) {
			nodeType = NodeType;

			counters = nodeNPC.counters.ConvertAll(x => new VisualNodeCounter(x));
		}

		public override object Clone() {
			return new NodeNPC(this);
		}
	}
}
