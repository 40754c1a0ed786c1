/*
 * And node with no data beyond Node's fields; its constructors only set nodeType to "and".
 */
namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeAnd : Node {
		public const string NodeType = "and";

		public NodeAnd() {
			nodeType = NodeType;
		}

		public NodeAnd(NodeAnd nodeAnd) : base(nodeAnd) {
			nodeType = NodeType;
		}

		public override object Clone() {
			return new NodeAnd(this);
		}
	}
}
