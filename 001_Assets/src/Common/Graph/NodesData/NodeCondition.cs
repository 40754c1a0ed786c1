/*
 * Condition node reusing NodeAction's data. Its private NodeType hides the inherited one, so the
 * attribute and both constructors use "condition", replacing the "action" that NodeAction's
 * constructors write first.
 */
namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeCondition : NodeAction {
		const string NodeType = "condition";

		public NodeCondition() {
			nodeType = NodeType;
		}

		public NodeCondition(NodeCondition nodeCondition) : base(nodeCondition) {
			nodeType = NodeType;
		}

		public override object Clone() {
			return new NodeCondition(this);
		}
	}
}
