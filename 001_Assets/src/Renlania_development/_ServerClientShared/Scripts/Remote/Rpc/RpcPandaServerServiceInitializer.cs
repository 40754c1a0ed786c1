/*
 * Registers RpcPandaServer as IRpcPandaServer, plus a factory that creates RpcPandaServerContext
 * instances.
 */
using Core;

namespace Server.Rpc
{
    public class RpcPandaServerServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<IRpcPandaServer, RpcPandaServer>();
            ioc.register<ISmartFactory<IRpcPandaServerContext>, SmartFactory<IRpcPandaServerContext, RpcPandaServerContext>>();
        }
    }
}
