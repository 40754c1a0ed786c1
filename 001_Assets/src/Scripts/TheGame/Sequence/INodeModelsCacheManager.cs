using GraphEditor;

namespace Platform
{
    /// <summary>
    /// Уже прочитанные документы редактора графов по имени файла
    /// </summary>
    public interface INodeModelsCacheManager
    {
        NodeSequenceModel getCachedModel(string fileName);
        void addNodeModel(string fileName, NodeSequenceModel model);
        void clearCache();
    }
}
