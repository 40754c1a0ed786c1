/*
 * Registers TauntMessageModel in the IoC container as the ITauntMessageModel implementation.
 */
using Core;

namespace GameGUI.TauntMessage
{
	public class TauntMessageModelServiceInitializer : IServiceInitializer 
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ITauntMessageModel, TauntMessageModel>();
		}
	}
}
