/*
 * Base graph node data with a copy constructor and a virtual Clone. Subclasses override Clone to
 * call their own copy constructor, so cloning through a Node reference gives a copy of the
 * concrete type. Link records one end of a connection as a node index plus a socket name.
 */
using System;
using Data;
using UnityEngine;

namespace GraphEditor {
    [Serializable]
    public class Link : ICloneable {
        public int nodeIndex;
        public string socket;

        public object Clone() {
            return new Link() {nodeIndex = nodeIndex, socket = socket};
        }
    }

    [Serializable]
    public class NodeQuestStartable : Node {
        public string initial_quest;

        public NodeQuestStartable() { }

        public NodeQuestStartable(NodeQuestStartable node) : base(node) {
            initial_quest = node.initial_quest;
        }

        public override object Clone() {
            return new NodeQuestStartable(this);
        }
    }

    [Serializable]
    public class Node : ICloneable {
        public string nodeType; 
        public string name;
        public Position2D position = new Position2D();
        public bool isInitial = true;

        public Node() { }

        public Node(Node node) {
            // position is rebuilt through the Position2D constructor, while the strings and the
            // flag are assigned directly.
            position = new Position2D(node.position);
            nodeType = node.nodeType;
            name = node.name;
            isInitial = node.isInitial;
        }

        public virtual object Clone() {
            return new Node(this);
        }
    }
}
