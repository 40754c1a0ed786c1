/*
 * Quest document node holding schedule, rewards, requirements, tags and display settings. The
 * parameterless constructor turns the three boolean flags into entries of questTags. The copy
 * constructor copies every declared field, building new lists for rewards, reqs, start and
 * questTags.
 */
using System.Collections.Generic;
using Data;
using Core;
using Game.Quest;

namespace GraphEditor {
	[NodeProduct(NodeType)]
	public class NodeDocumentQuest : Node {
		public const string NodeType = "documentQuest";
		public int version;
		public bool isShowed;
		public bool isAutoStart = true;
		public List<QuestStartDateTime> start = new List<QuestStartDateTime>();
		public List<Loot> rewards = new List<Loot>();
		public bool isAutoComplete = true;
		public List<QuestRequirements> reqs = new List<QuestRequirements>();
		public List<string> questTags = new List<string>();
		public string regionName;
		public string picture;
		public string series;
		public string sort_id;
		public bool disabled;
		public int priority;
		public int start_duration;
		public int duration;
		public int resurrected_cooldown;
		public string stop;

		/// <summary>
		/// Field initializers run before this body, so isAutoStart and isAutoComplete begin as
		/// true, isShowed as false, and questTags as empty. A new node therefore ends with
		/// questTags holding the names of QuestTags.autostart and QuestTags.autocomplete, with both
		/// flags cleared. The interface_show branch is skipped because isShowed is false.
		/// </summary>
		public NodeDocumentQuest() {
			nodeType = NodeType;

			if (isAutoStart) {
				if (!questTags.Contains(QuestTags.autostart.ToString())) {
					questTags.Add(QuestTags.autostart.ToString());
					isAutoStart = false;
				}
			}

			if (isAutoComplete) {
				if (!questTags.Contains(QuestTags.autocomplete.ToString())) {
					questTags.Add(QuestTags.autocomplete.ToString());
					isAutoComplete = false;
				}
			}

		    if (isShowed) {
		        if (!questTags.Contains(QuestTags.interface_show.ToString()))
		        {
		            questTags.Add(QuestTags.interface_show.ToString());
                    isShowed = false;
                }
		    }
            
		}

		/// <summary>
		/// Flags and tags are copied as they stand in the source without rerunning the tag
		/// conversion, so a source whose flags were cleared yields a clone with them cleared too.
		/// </summary>
		public NodeDocumentQuest(NodeDocumentQuest node) : base(node) {
			nodeType = NodeType;

			isShowed = node.isShowed;
			rewards = new List<Loot>();
			foreach (var reward in node.rewards) {
				rewards.Add(new Loot(reward));
			}

			reqs = new List<QuestRequirements>();
			foreach (var req in node.reqs) {
				reqs.Add(new QuestRequirements(req));
			}

			isAutoStart = node.isAutoStart;
			isAutoComplete = node.isAutoComplete;
			start = new List<QuestStartDateTime>();
			foreach (var s in node.start) {
				start.Add(new QuestStartDateTime(s));
			}

			questTags = new List<string>();
			foreach (var tag in node.questTags) {
				questTags.Add(tag);
			}

			start_duration = node.start_duration;
			duration = node.duration;
			resurrected_cooldown = node.resurrected_cooldown;
			stop = node.stop;
			disabled = node.disabled;
			regionName = node.regionName;
			priority = node.priority;
			version = node.version;
			picture = node.picture;
			series = node.series;
			sort_id = node.sort_id;
		}

		public override object Clone() {
			return new NodeDocumentQuest(this);
		}
	}
}
