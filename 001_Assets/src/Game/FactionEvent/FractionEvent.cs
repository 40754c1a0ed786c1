/*
 * Registers FactionEventModel as the IoC implementation of IFactionEventModel when services are
 * initialised.
 */
using Data.GameObjects;
using Game.Requirements;
using Server;
using Server.Auxiliary;
using Data.Server.FactionEvent;
using Common;

namespace Game.FactionEvent
{
    public class FractionEventModelReg : Core.IServiceInitializer
    {
        public void registerServices(Core.IIoC ioc)
        {
            ioc.register<IFactionEventModel, FactionEventModel>();
        }
    }
}
