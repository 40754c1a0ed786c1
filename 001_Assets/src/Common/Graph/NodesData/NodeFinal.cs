/*
 * Final node with no data beyond Node's fields; its constructors only set nodeType to "final".
 */
namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeFinal : Node {
		public const string NodeType = "final";

		public NodeFinal() {
			nodeType = NodeType;
		}

		public NodeFinal(NodeFinal nodeFinal) : base(nodeFinal) {
			nodeType = NodeType;
		}

		public override object Clone() {
			return new NodeFinal(this);
		}
	}
}
