/*
 * Registers QuestsModel as the IQuestsModel implementation in the container.
 */
using Core;

namespace Game.Quest
{
	public class ModelServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IQuestsModel, QuestsModel>();
		}
	}
}
