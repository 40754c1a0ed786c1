/*
 * Include node that stores a sequence name as a plain string; cloning copies that string with the
 * base fields and sets nodeType to "include".
 */
using Core;
using UnityEngine;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeSequenceInclude : Node {
		public const string NodeType = "include";
		public string sequenceName;

		public NodeSequenceInclude() {
			nodeType = NodeType;
		}

		public NodeSequenceInclude(NodeSequenceInclude node) : base(node) {
			nodeType = NodeType;
			sequenceName = node.sequenceName;
		}

		public override object Clone() {
			return new NodeSequenceInclude(this);
		}
	}
}
