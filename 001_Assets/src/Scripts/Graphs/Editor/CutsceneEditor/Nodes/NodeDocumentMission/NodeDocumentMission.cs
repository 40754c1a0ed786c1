/*
 * Graph-editor node that holds mission settings: the initial quest, the encounter flag, the
 * version and the autobattle price. Clone goes through the copy constructor, which copies these
 * four fields and resets nodeType.
 */
using UnityEngine;

namespace GraphEditor
{
	[NodeProduct(NodeType)]
	public class NodeDocumentMission : Node {
		public const string NodeType = "documentMission";

		public string initial_quest;
		public bool isEncounter;
		public int version;
		public int autobattle_price;
		public NodeDocumentMission()
		{
			nodeType = NodeType;
		}

		public NodeDocumentMission(NodeDocumentMission node)
			: base((Node)node)
		{
			nodeType = NodeType;
			isEncounter = node.isEncounter;
			initial_quest = node.initial_quest;
			version = node.version;
            autobattle_price = node.autobattle_price;
        }

		public override object Clone()
		{
			return new NodeDocumentMission(this);
		}
	}
}
