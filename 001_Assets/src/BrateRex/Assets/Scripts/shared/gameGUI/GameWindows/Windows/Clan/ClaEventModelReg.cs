/*
 * Binds IClanEventsModel to ClanEventsModel in the IoC container during service registration.
 */
using Core;

namespace GameGUI.Windows.Clan
{
public class ClaEventModelReg : IServiceInitializer{
	#region IServiceInitializer implementation

	public void registerServices(IIoC ioc) {
		ioc.register<IClanEventsModel, GameGUI.Windows.Clan.ClanEventsModel>();
	}
	#endregion
}
}
