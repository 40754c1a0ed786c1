/*
 * Comment node storing two Position2D corners; the copy constructor assigns them directly, unlike
 * Node's position, which it rebuilds through the Position2D constructor.
 */
using Data;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeComment : Node {
		public const string NodeType = "comment";

		public Position2D encloseMinPose;
		public Position2D encloseMaxPose;

		public NodeComment() {
			nodeType = NodeType;
		}

		public NodeComment(NodeComment node) : base(node) {
			nodeType = NodeType;

			encloseMinPose = node.encloseMinPose;
			encloseMaxPose = node.encloseMaxPose;
		}

		public override object Clone() {
			return new NodeComment(this);
		}
	}
}
