/*
 * Registers RecompenseAccruer as the IRecompenseAccruer implementation.
 */
namespace Server.Auxiliary
{
	public class BoosterReceiverServiceInitializer : Core.IServiceInitializer
	{
		public void registerServices(Core.IIoC ioc)
		{
			ioc.register<IRecompenseAccruer, RecompenseAccruer>();
		}
	}
}
