/*
 * Registers ClientWithUI as the IClientWithUI implementation.
 */
namespace Server.Auxiliary
{
	public class ClientWithUIServiceInitializer : Core.IServiceInitializer
	{
		public void registerServices(Core.IIoC ioc)
		{
			ioc.register<IClientWithUI, ClientWithUI>();
		}
	}
}
