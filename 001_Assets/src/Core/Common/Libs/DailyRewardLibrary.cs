/*
 * Registers and defines the daily reward template library. The IoC maps
 * ISimpleLibrary<DailyRewardTemplate> to DailyRewardLibrary, which hands its base class the
 * templates file name.
 */
using Core;
using Game;
using Platform.Storage;
using Platform;
using Game.Auxiliary;
using Data;


namespace GameGUI.Windows.DailyReward
{
	public class VIPStatusLibraryReg : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<DailyRewardTemplate>, DailyRewardLibrary>();
		}
	}

	public class DailyRewardLibrary : SimpleLibrary<DailyRewardTemplate>
	{
		private const string TemplatesFilePath = "daily_rewards.json";

		public DailyRewardLibrary(ILog log, ISimpleDiskStorage simpleStorage)
			: base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
