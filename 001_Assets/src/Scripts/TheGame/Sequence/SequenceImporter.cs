/*
 * Turns node-graph files into CutsceneSequence objects. load first checks INodeModelsCacheManager
 * for a parsed NodeSequenceModel for the file name. On a miss it parses the text resource and
 * caches the result. getSequences then makes two passes over the nodes. The first converts each
 * node by its type, "Sequence" into a CutsceneSequence and "cutscene" into a SequenceShot. The
 * second wires each sequence to its shots and each shot to the shots on its output sockets.
 * loadNamedSequences reads an index file that lists one sequence path per line and loads
 * "<path>.json" for each entry.
 */
using Data.Battle;
using Data.GameObjects;
using GraphEditor;
using Platform;
using Platform.Storage;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Game.Sequences
{
    public class SequenceImporter : ISequenceImporter
    {
        private const string SequenceFolderName = "BattleScenes/Sequences";
        private const string SequenceIndexFileName = "index.txt";

        private const string LogTag = "SequenceImporter";

        private IResourceManager _resourceManager;
        private ILog _log;
        private bool _logLoadedFiles;

        private NodeFactory _nodeFactory;

        /// <summary>
        /// Both maps are keyed by node type. A node whose type is not a key is converted to null
        /// and is not linked.
        /// </summary>
        private Dictionary<string, ConverterDelegate> _convertersMap;
        private Dictionary<string, ConverterDelegate> _linkersMap;

        /// <summary>
        /// A converter receives the shared context, the node, and the link pairs whose output end
        /// is that node.
        /// </summary>
        private delegate object ConverterDelegate(Context context, Node node, List<LinkPair> links);

        public SequenceImporter(ILog log, IResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
            _log = log;

            _nodeFactory = new NodeFactory();

            _convertersMap = new Dictionary<string, ConverterDelegate>()
            {
                { "Sequence", createSequence },
                { "cutscene", createShot },
            };

            _linkersMap = new Dictionary<string, ConverterDelegate>()
            {
                { "Sequence", linkSequence },
                { "cutscene", linkShotBase },
            };
        }

        public void setLoadedFilesLog(bool logLoadedFiles)
        {
            _logLoadedFiles = logLoadedFiles;
        }

        /// <summary>
        /// nodeToSequence is optional. When given, it is filled with node index → created sequence,
        /// so a caller can find which graph node produced which sequence.
        /// </summary>
        public List<CutsceneSequence> load(string fileName, Dictionary<int, CutsceneSequence> nodeToSequence = null)
        {
            if (_logLoadedFiles)
            {
                _log.Log(LogTag, fileName);
            }
            // The cache stores the parsed model, not the converted objects. Repeated loads of one
            // file skip parsing but still build fresh sequences and shots.
            NodeSequenceModel nodeSequenceModel = TheGame.ioc.getClass<INodeModelsCacheManager>().getCachedModel(fileName);
            if (nodeSequenceModel == null)
            {
                TextAsset res = _resourceManager.getResource<TextAsset>(fileName);
                var modelFile = new GraphEditor.Auxiliary.NodeEditorModelFile(fileName, _nodeFactory);
                nodeSequenceModel = modelFile.loadFromString(res.text);

                TheGame.ioc.getClass<INodeModelsCacheManager>().addNodeModel(fileName, nodeSequenceModel);
            }

            return getSequences(nodeSequenceModel, nodeToSequence);
        }

        private List<string> loadIndex(string fileName)
        {
            List<string> result = new List<string>();
            byte[] bytes = _resourceManager.getResource<TextAsset>(fileName).bytes;

            // A null byte array makes this method return null, which loadNamedSequences reports as
            // an unreadable index.
            if (bytes == null)
            {
                return null;
            }

            // Every line becomes an entry, including blank lines, in file order.
            MemoryStream ms = new MemoryStream(bytes);
            using (StreamReader sr = new StreamReader(ms))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    result.Add(line);
                    line = sr.ReadLine();
                }
            }

            return result;
        }

        public List<CutsceneSequence> loadSequences(string baseFolderPath = "", string indexFileName = "")
        {
            // A null or empty argument falls back to the defaults, "BattleScenes/Sequences" and
            // "index.txt".
            List<NamedCutsceneSequence> namedSequences = loadNamedSequences(string.IsNullOrEmpty(baseFolderPath) ? SequenceFolderName : baseFolderPath,
                                                                            string.IsNullOrEmpty(indexFileName) ? SequenceIndexFileName : indexFileName);
            List<CutsceneSequence> sequences = new List<CutsceneSequence>();

            for (int i = 0; i < namedSequences.Count; i++)
            {
                sequences.Add(namedSequences[i].sequence);
            }

            return sequences;
        }

        public List<NamedCutsceneSequence> loadNamedSequences(string baseFolderPath, string indexFileName)
        {
            string indexFilePath = FileUtility.appendToPath(baseFolderPath, indexFileName);
            List<string> sequencesPaths = loadIndex(indexFilePath);

            if (sequencesPaths == null)
            {
                _log.LogErrorFormat(LogTag, "Can't read an index file ({0})!", indexFilePath);
                return null;
            }

            List<NamedCutsceneSequence> sequences = new List<NamedCutsceneSequence>();

            foreach (string sequencePath in sequencesPaths)
            {
                // The index line is a path relative to the base folder with no extension. The file
                // path is built from the base folder and that line, with ".json" appended.
                // fileName keeps the bare index line.
                string sequenceFilePath = string.Format("{0}.json", FileUtility.appendToPath(baseFolderPath, sequencePath));
                List<CutsceneSequence> sequencesArray = load(sequenceFilePath);

                if (sequencesArray == null)
                {
                    _log.LogErrorFormat(LogTag, "Can't read sequences from {0}!", sequenceFilePath);
                    continue;
                }

                // One file can hold several sequences, and all of them are tagged with the same
                // index line.
                for (int i = 0; i < sequencesArray.Count; i++)
                {
                    sequences.Add(new NamedCutsceneSequence()
                    {
                        fileName = sequencePath,
                        sequence = sequencesArray[i]
                    });
                }
            }

            return sequences;
        }

        /// <summary>
        /// model.links is a flat list in which the entries at i and i + 1 form one link, the output
        /// end followed by the input end. The list therefore needs an even length. selectByOutput
        /// chooses which end is compared with nodeIndex. For example, links [A→B, A→C] stored as
        /// [A,B,A,C], queried for A by output, give the pairs (A,B) and (A,C).
        /// </summary>
        private static List<LinkPair> getLinkPairs(NodeSequenceModel model, int nodeIndex, bool selectByOutput)
        {
            List<LinkPair> linkPairs = new List<LinkPair>();

            for (int i = 0; i < model.links.Count; i += 2)
            {
                int j = i + (selectByOutput ? 0 : 1);
                Link link = model.links[j];

                if (link.nodeIndex == nodeIndex)
                {
                    linkPairs.Add(new LinkPair(model.links[i], model.links[i + 1]));
                }
            }

            return linkPairs;
        }

        private class LinkPair
        {
            public Link first;
            public Link second;

            public LinkPair(Link first, Link second)
            {
                this.first = first;
                this.second = second;
            }
        }

        /// <summary>
        /// convertedNodes is indexed like model.nodes, so a link's nodeIndex can look up the object
        /// created for that node.
        /// </summary>
        private class Context
        {
            public List<object> convertedNodes;
        }

        private object convertNode(Context context, Dictionary<string, ConverterDelegate> map, Node node, List<LinkPair> links)
        {
            if (map.ContainsKey(node.nodeType))
            {
                return map[node.nodeType](context, node, links);
            }

            return null;
        }

        private object createSequence(Context context, Node node, List<LinkPair> links)
        {
            NodeSequence nodeSequence = (NodeSequence)node;

            CutsceneSequence sequence = new CutsceneSequence(nodeSequence.sequence, nodeSequence.name);

            return sequence;
        }

        private object createShot(Context context, Node node, List<LinkPair> links)
        {
            NodeCutscene nodeShot = (NodeCutscene)node;

            SequenceShot shot = new SequenceShot(nodeShot.shot);
            initShotBase(context, shot, links);
            return shot;
        }

        private object initShotBase(Context context, SequenceShotBase shot, List<LinkPair> links)
        {
            return shot;
        }

        /// <summary>
        /// The sequence node's own converted object is found through the output end of its first
        /// link. The sequence's shots list is replaced with the receivers of all its links, in link
        /// order. A receiver whose conversion failed is stored as null.
        /// </summary>
        private object linkSequence(Context context, Node node, List<LinkPair> links)
        {
            if (links.Count == 0)
            {
                return null;
            }

            List<SequenceShotBase> shots = new List<SequenceShotBase>();

            object sequenceObject = context.convertedNodes[links[0].first.nodeIndex];
            if (!(sequenceObject is CutsceneSequence))
            {
                return null;
            }

            CutsceneSequence sequence = (CutsceneSequence)sequenceObject;

            foreach (LinkPair link in links)
            {
                shots.Add((SequenceShotBase)context.convertedNodes[link.second.nodeIndex]);
            }

            sequence.shots = shots;

            return null;
        }

        /// <summary>
        /// Each receiver is appended under the sender's output socket name. The per-socket list is
        /// created on first use, several links on one socket keep link order, and a repeated link
        /// adds a duplicate entry.
        /// </summary>
        private object linkShotBase(Context context, Node node, List<LinkPair> links)
        {
            foreach (LinkPair link in links)
            {
                SequenceShotBase senderShot = (SequenceShotBase)context.convertedNodes[link.first.nodeIndex];
                SequenceShotBase receiverShot = (SequenceShotBase)context.convertedNodes[link.second.nodeIndex];

                string socket = link.first.socket;
                if (!senderShot.links.ContainsKey(socket))
                {
                    senderShot.links.Add(socket, new List<SequenceShotBase>());
                }

                senderShot.links[socket].Add(receiverShot);
            }

            return null;
        }

        public List<CutsceneSequence> getSequences(NodeSequenceModel model, Dictionary<int, CutsceneSequence> nodeToSequence = null)
        {
            Context context = new Context()
            {
                convertedNodes = new List<object>()
            };

            List<CutsceneSequence> sequences = new List<CutsceneSequence>();

            for (int i = 0; i < model.nodes.Count; i++)
            {
                Node node = model.nodes[i];
                List<LinkPair> links = getLinkPairs(model, i, true);

                // First pass: convert every node before any linking, because a link may point to a
                // node with a higher index.
                object convertedObject = convertNode(context, _convertersMap, node, links);

                // A failed conversion is only logged. Its null is still added below so that later
                // indexes stay aligned with model.nodes.
                if (convertedObject == null)
                {
                    _log.LogErrorFormat(LogTag, "Error processing node '{0}'!\n", node.name);
                }

                if (convertedObject is CutsceneSequence)
                {
                    CutsceneSequence sequence = convertedObject as CutsceneSequence;
                    sequences.Add(sequence);
                    if (nodeToSequence != null)
                    {
                        nodeToSequence[i] = convertedObject as CutsceneSequence;
                    }
                }

                context.convertedNodes.Add(convertedObject);
            }

            // Second pass: linker return values are ignored, since linkers only change the objects
            // already in convertedNodes.
            for (int i = 0; i < model.nodes.Count; i++)
            {
                Node node = model.nodes[i];
                // Links are selected by their output end, so each link is handled exactly once, by
                // its sender node.
                List<LinkPair> links = getLinkPairs(model, i, true);

                convertNode(context, _linkersMap, node, links);
            }

            return sequences;
        }

    }
}
