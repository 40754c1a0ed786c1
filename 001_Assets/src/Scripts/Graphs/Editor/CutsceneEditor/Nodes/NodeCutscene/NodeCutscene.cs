/*
 * Graph-editor node types for cutscenes. NodeCutsceneBase lets callers fetch a node's shot through
 * getShotBase without knowing the concrete type. NodeCutscene registers under NodeType and clones
 * by building a new SequenceShot from the source node's shot, so the clone does not hold the
 * source's shot instance.
 */
using UnityEngine;

namespace GraphEditor
{
	public abstract class NodeCutsceneBase : Node {
		public NodeCutsceneBase()
		{
		}

		public NodeCutsceneBase(NodeCutsceneBase baseNodeCutscene)
			: base((Node)baseNodeCutscene)
		{
		}

		public abstract SequenceShotBase getShotBase();
	}

	[NodeProduct(NodeType)]
	public class NodeCutscene : NodeCutsceneBase {
		public const string NodeType = "cutscene";

		public SequenceShot shot = new SequenceShot();

		public NodeCutscene()
		{
			nodeType = NodeType;
		}

		/// <summary>
		/// nodeType is set again here because this path skips the parameterless constructor.
		/// </summary>
		public NodeCutscene(NodeCutscene nodeCutscene)
			: base((NodeCutsceneBase)nodeCutscene)
		{
			nodeType = NodeType;
			shot = new SequenceShot(nodeCutscene.shot);
		}

		public override object Clone()
		{
			return new NodeCutscene(this);
		}

		public override SequenceShotBase getShotBase()
		{
			return shot;
		}
	}
}
