/*
 * Registers HeroGearLibrary in the IoC container as the HeroGearTemplate library; it hands
 * heroes_gear.json to the SimpleLibrary base as its templates file.
 */
using Core;
using Platform.Storage;

namespace Game.Gear
{
	public class HeroGearLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<HeroGearTemplate>, HeroGearLibrary>();
		}
	}

	public class HeroGearLibrary : SimpleLibrary<HeroGearTemplate>
	{
		private const string TemplatesFilePath = "heroes_gear.json";

		public HeroGearLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
