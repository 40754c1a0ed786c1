/*
 * Start-include node carrying only the base Node fields; cloning copies those and sets nodeType to
 * "start_include".
 */
using Core;
using UnityEngine;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeStartSequenceInclude : Node {
		public const string NodeType = "start_include";

		public NodeStartSequenceInclude() {
			nodeType = NodeType;
		}

		public NodeStartSequenceInclude(NodeStartSequenceInclude node) : base(node) {
			nodeType = NodeType;
		}

		public override object Clone() {
			return new NodeStartSequenceInclude(this);
		}
	}
}
