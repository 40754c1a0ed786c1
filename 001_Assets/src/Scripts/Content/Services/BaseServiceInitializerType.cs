/*
 * Single-method contract that receives the IIoC container to register services into.
 */
namespace Core
{
	public interface IServiceInitializer
	{
		void registerServices(IIoC ioc);
	}
}
