/*
 * Registers DefendersScreenModel as the implementation of IDefendersScreenModel in the IoC
 * container.
 */
using Core;
using Platform;

namespace GameGUI.Screens
{
    public class HeroCollectionModelReg : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            ioc.register<IDefendersScreenModel, DefendersScreenModel>();
        }
    }
}
