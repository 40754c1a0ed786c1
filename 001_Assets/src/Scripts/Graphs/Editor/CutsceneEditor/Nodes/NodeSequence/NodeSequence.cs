/*
 * Graph-editor node that wraps a CutsceneSequence. Clone builds a new sequence from the source
 * node's sequence, passing string.Empty as its second argument.
 */
using UnityEngine;

namespace GraphEditor
{
	[NodeProduct(NodeType)]
	public class NodeSequence : Node {
		public const string NodeType = "Sequence";

		public CutsceneSequence sequence = new CutsceneSequence();

		public NodeSequence()
		{
			nodeType = NodeType;
		}

		public NodeSequence(NodeSequence nodeSequence)
			: base((Node)nodeSequence)
		{
			nodeType = NodeType;
			sequence = new CutsceneSequence(nodeSequence.sequence, string.Empty);
		}

		public override object Clone()
		{
			return new NodeSequence(this);
		}
	}
}
