/*
 * Submission node holding a submission_id string and a counter list. Its copy constructor copies
 * the id and builds a new counter list, with each element made by the VisualNodeCounter copy
 * constructor.
 */
using System.Collections.Generic;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeSubmission : Node {
		public const string NodeType = "submission";
		public string submission_id;
		public List<VisualNodeCounter> counters = new List<VisualNodeCounter>();

		public NodeSubmission() {
			nodeType = NodeType;
		}

		public NodeSubmission(NodeSubmission nodeSubmission) : base(nodeSubmission) {
			nodeType = NodeType;

			submission_id = nodeSubmission.submission_id;
			counters = nodeSubmission.counters.ConvertAll(x => new VisualNodeCounter(x));
		}

		public override object Clone() {
			return new NodeSubmission(this);
		}
	}
}
