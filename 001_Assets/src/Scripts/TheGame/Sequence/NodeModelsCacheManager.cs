/*
 * Stores node sequence models in a dictionary keyed by file name. A lookup miss returns null,
 * adding under an existing name replaces the entry, and clearCache drops every entry.
 */
using System.Collections.Generic;
using GraphEditor;

namespace Platform
{
    public class NodeModelsCacheManager : INodeModelsCacheManager
    {
        private readonly Dictionary<string, NodeSequenceModel> _models = new Dictionary<string, NodeSequenceModel>();

        public NodeSequenceModel getCachedModel(string fileName)
        {
            NodeSequenceModel model;
            _models.TryGetValue(fileName, out model);
            return model;
        }

        public void addNodeModel(string fileName, NodeSequenceModel model)
        {
            _models[fileName] = model;
        }

        public void clearCache()
        {
            _models.Clear();
        }
    }
}
