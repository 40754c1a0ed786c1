/*
 * Registers ClanStashModel as the IClanStashModel implementation in the IoC container.
 */
using Core;

namespace GameGUI.Windows.Clan
{
	public class ClanStashModelReg : IServiceInitializer
	{
		#region IServiceInitializer implementation

		public void registerServices (IIoC ioc)
		{
			ioc.register<IClanStashModel, ClanStashModel> ();
		}

		#endregion


	}
}
