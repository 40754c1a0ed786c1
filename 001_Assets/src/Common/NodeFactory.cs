using Common;

namespace GraphEditor
{
    /// <summary>
    /// Узлы документов редактора графов по их nodeType (классы с атрибутом NodeProduct)
    /// </summary>
    public class NodeFactory : BasicFactory<Node>
    {
        public NodeFactory()
        {
            registerTypesByAttribute<NodeProduct>(typeof(Node));
        }
    }
}
