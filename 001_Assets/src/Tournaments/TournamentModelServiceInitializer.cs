/*
 * Registers TournamentModel as the implementation the IoC container resolves for ITournamentModel.
 */
using Core;

namespace GameGUI.Windows.Tournament
{
	public class TournamentModelServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ITournamentModel, TournamentModel>();
		}
	}
}
