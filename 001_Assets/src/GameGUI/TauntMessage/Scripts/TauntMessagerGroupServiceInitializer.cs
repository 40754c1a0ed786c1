/*
 * Registers TauntMessagerGroup in the IoC container as the ITauntMessagerGroup implementation.
 */
using Core;

namespace GameGUI.TauntMessage
{
	public class TauntMessagerGroupServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ITauntMessagerGroup, TauntMessagerGroup>();
		}
	}
}
