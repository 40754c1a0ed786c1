/*
 * Registers NodeModelsCacheManager as the INodeModelsCacheManager implementation in the IoC
 * container.
 */
using Core;

namespace Platform
{
    public class NodeModelsServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<INodeModelsCacheManager, NodeModelsCacheManager>();
        }
    }
}
