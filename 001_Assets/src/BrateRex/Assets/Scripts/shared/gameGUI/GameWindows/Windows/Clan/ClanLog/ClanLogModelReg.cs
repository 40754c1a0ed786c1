/*
 * Binds IClanLogModel to ClanLogModel in the IoC container during service registration.
 */
using Core;

namespace GameGUI.Windows.Clan
{
public class ClanLogModelReg : IServiceInitializer{
	#region IServiceInitializer implementation

	public void registerServices(IIoC ioc) {
		ioc.register<GameGUI.Windows.Clan.IClanLogModel, GameGUI.Windows.Clan.ClanLogModel>();
	}
	#endregion
}
}
