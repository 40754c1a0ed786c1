/*
 * Binds IClanModel to ClanModel in the IoC container during service registration.
 */
using Core;

namespace GameGUI.Windows.Clan
{
public class ClanModelReg : IServiceInitializer{
	#region IServiceInitializer implementation

	public void registerServices(IIoC ioc) {
		ioc.register<GameGUI.Windows.Clan.IClanModel, GameGUI.Windows.Clan.ClanModel>();
	}
	#endregion
}
}
