/*
 * Action node whose payload is held as object and copied through BaseActionData.Clone.
 */
using Game.Quest;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeAction : Node {
		public const string NodeType = "action";
		public string actionType;
		public object action;
		

		public NodeAction() {
			nodeType = NodeType;
		}

		public NodeAction(NodeAction nodeAction) : base(nodeAction) {
			nodeType = NodeType;

			actionType = nodeAction.actionType;
			// The as cast yields null for a null action or one that is not a BaseActionData, and
			// the Clone call then throws NullReferenceException.
			action = (nodeAction.action as BaseActionData).Clone();
		}

		public override object Clone() {
			return new NodeAction(this);
		}
	}
}
