/*
 * Node classes carry this as an attribute, passing their NodeType string to BasicFactoryProduct.
 */
using Common;

namespace GraphEditor
{
    public class NodeProduct : BasicFactoryProduct
    {
        public NodeProduct(string productName) : base(productName) { }
    }
}
