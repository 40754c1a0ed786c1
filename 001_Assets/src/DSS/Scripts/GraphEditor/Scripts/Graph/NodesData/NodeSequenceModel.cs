/*
 * Whole graph document: its nodes, the links between them, and document-level quest settings.
 * Links are stored in pairs, with one end at an even index and the other end at the next index.
 * linksMeta holds one entry per pair, at half the pair's first index. Breaking a link removes both
 * ends and the meta entry. Removing a node first breaks its links and then renumbers the remaining
 * link ends.
 */
using System;
using Core;
using Data;
using System.Collections.Generic;
using Game.Requirements;

namespace GraphEditor
{
    /// <summary>
    /// Per-link requirement data; entry k belongs to the pair at links[2k] and links[2k+1].
    /// </summary>
    public class NodeLinkMeta
    {
        public Requirement requirements = new Requirement();
    }

    [Serializable]
    public class NodeSequenceModel : ICloneable
    {
        public const string DocumentUniversal = "universal";
        public const string DocumentMission = "mission";
        public const string DocumentCutsceneSequence = "cutsceneSequence";
        public const string DocumentQuest = "quest";

        public string documentType = string.Empty;
        public string documentName = string.Empty;

        public string initial_quest;
        public bool isEncounter = true;

        public int autobattle_price;

        public Position2D scrollPosition;
        public List<NodeLinkMeta> linksMeta = new List<NodeLinkMeta>();
        public List<Link> links = new List<Link>();
        public List<Node> nodes = new List<Node>();
        
        public int version;
        public bool isShowed;
        public List<Loot> rewards = new List<Loot>();
        public bool isAutoStart = true;
        public bool isAutoComplete = true;
        public List<QuestRequirements> reqs = new List<QuestRequirements>();
        public List<QuestStartDateTime> start = new List<QuestStartDateTime>();
        public List<string> questTags = new List<string>();
        public string sort_id;
        public string region;
        public string picture;
        public string series;
        public bool disabled;
        public int priority;
        public int start_duration;
        public int duration;
        public int resurrected_cooldown;
        public string stop;

        public NodeSequenceModel() { }

        /// <summary>
        /// id must be the even index of a pair's first end. After the first RemoveAt, the second
        /// end shifts into id, so removing at id twice drops the whole pair. For id 4, entries 4
        /// and 5 are removed, along with linksMeta[2].
        /// </summary>
        public void breakLink(int id) {
            if (
                id >= 0
                && links.Count > id
            ) {
                links.RemoveAt(id);
                links.RemoveAt(id);
                int index = id / 2;
                linksMeta.RemoveAt(index);
            }
        }

        bool isLinkConnectedToNode(int linkIndex, int nodeIndex) {
            Link firstLink = links[linkIndex];
            Link secondLink = links[linkIndex + 1];
            return nodeIndex == firstLink.nodeIndex || nodeIndex == secondLink.nodeIndex;
        }

        public bool IsLinkConnectedToNode(int linkIndex, int nodeIndex, bool linkEnd) {
            // linkIndex is a pair's first index; when linkEnd is true, the check uses the second
            // end at linkIndex + 1.
            Link link = links[linkIndex + (linkEnd ? 1 : 0)];

            return nodeIndex == link.nodeIndex;
        }

        public void removeNode(int nodeIndex) {
            // Links are broken while indices still refer to the old node positions. After
            // RemoveAt, every link end above nodeIndex is decremented to follow the shift, so
            // removing node 2 turns references to node 3 into 2.
            breakAllLinks(nodeIndex);
            nodes.RemoveAt(nodeIndex);
            
            for (int i=0; i < links.Count; i++) {
                if (links[i].nodeIndex > nodeIndex) {
                    links[i].nodeIndex--;
                }
            }
        }

        void breakAllLinks(int nodeIndex) {
            int i = 0;
            // i advances only when the pair at i survives, because a removal shifts the next pair
            // into position i.
            while (i < links.Count) {
                if (isLinkConnectedToNode(i, nodeIndex)) {
                    links.RemoveAt(i);
                    links.RemoveAt(i);
                    int linkGroupIndex = i / 2;
                    linksMeta.RemoveAt(linkGroupIndex);
                } else {
                    i = i + 2;
                }
            }
        }

        public virtual object Clone() {
            // MemberwiseClone copies value fields and references, including scrollPosition. Every
            // list is then replaced so clone and source share no list, and nodes go through their
            // virtual Clone. The new NodeLinkMeta objects take each source requirements value
            // without copying it.
            var node = (NodeSequenceModel) MemberwiseClone();
            node.nodes = nodes.ConvertAll(x => (Node) x.Clone());
            node.linksMeta = linksMeta.ConvertAll(x => new NodeLinkMeta() {requirements = x.requirements});
            node.rewards = rewards.ConvertAll(x => new Loot(x));
            node.reqs = reqs.ConvertAll(x => new QuestRequirements(x));
            node.start = start.ConvertAll(x => new QuestStartDateTime(x));
            node.questTags = new List<string>(questTags);
            node.links = new List<Link>();
            foreach (var link in links) {
                node.links.Add(((Link) link.Clone()));
            }

            return node;
        }
    }
}
