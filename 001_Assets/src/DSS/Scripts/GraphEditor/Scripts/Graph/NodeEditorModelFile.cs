/*
 * Turns graph editor JSON text into a NodeSequenceModel. The top-level keys other than nodes are
 * merged onto the model. Each entry of the nodes list then becomes a Node, created by NodeFactory
 * from its nodeType and merged with its own keys. _fileName appears only in log messages. A parse
 * failure returns null, while bad or unknown node entries are logged and replaced by a plain Node
 * rather than dropped, so the node count matches the input list.
 */
using System.Collections.Generic;
using Common;

namespace GraphEditor.Auxiliary
{
    /// <summary>
    /// Документ редактора графов (JSON): поля NodeSequenceModel и список узлов,
    /// каждый узел создается NodeFactory по его nodeType и заполняется своими полями
    /// </summary>
    public class NodeEditorModelFile
    {
        private const string LogTag = "NodeEditorModelFile";
        private const string NodesKey = "nodes";
        private const string NodeTypeKey = "nodeType";

        private readonly string _fileName;
        private readonly NodeFactory _nodeFactory;

        public NodeEditorModelFile(string fileName, NodeFactory nodeFactory)
        {
            _fileName = fileName;
            _nodeFactory = nodeFactory;
        }

        public NodeSequenceModel loadFromString(string text)
        {
            Dictionary<string, object> document = TheGame.ioc.getClass<IJsonToDictionary>().parse(text);
            if (document == null)
            {
                TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "Can't parse document '{0}'", _fileName);
                return null;
            }

            // A nodes value that is not a list is treated as absent, and no nodes are added.
            List<object> nodesRaw = document.ContainsKey(NodesKey) ? document[NodesKey] as List<object> : null;
            // Merging a copy keeps nodes out of the model merge without changing the parsed
            // document.
            Dictionary<string, object> modelRaw = new Dictionary<string, object>(document);
            modelRaw.Remove(NodesKey);

            NodeSequenceModel model = new NodeSequenceModel();
            MergeObject.mergeObject(model, modelRaw);

            if (nodesRaw != null)
            {
                foreach (object nodeObject in nodesRaw)
                {
                    Dictionary<string, object> nodeRaw = nodeObject as Dictionary<string, object>;
                    // A non-object entry, or one whose nodeType is missing or not a string, gives
                    // a null type. That case takes the same unknown-type branch as a type the
                    // factory does not create.
                    string nodeType = nodeRaw != null && nodeRaw.ContainsKey(NodeTypeKey) ? nodeRaw[NodeTypeKey] as string : null;

                    Node node = nodeType != null ? _nodeFactory.create(nodeType) : null;
                    if (node == null)
                    {
                        TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "Unknown node type '{0}' in '{1}'", nodeType, _fileName);
                        node = new Node();
                    }
                    if (nodeRaw != null)
                    {
                        MergeObject.mergeObject(node, nodeRaw);
                    }
                    model.nodes.Add(node);
                }
            }

            return model;
        }
    }
}
