/*
 * Registers BoosterLibrary as the ISimpleLibrary<Booster> service; the library only passes
 * boosters.json to SimpleLibrary, together with the log and the disk storage.
 */
using Core;
using Platform.Storage;

namespace Game.Store
{
	public class BoosterLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<Booster>, BoosterLibrary>();
		}
	}

	public class BoosterLibrary : SimpleLibrary<Booster>
	{
		private const string TemplatesFilePath = "boosters.json";

		public BoosterLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
