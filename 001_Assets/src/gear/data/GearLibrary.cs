/*
 * Registers GearLibrary in the IoC container as the GearTemplate library; it hands gear.json to
 * the SimpleLibrary base as its templates file.
 */
using Core;
using Platform.Storage;

namespace Game.Gear
{
	public class GearLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<GearTemplate>, GearLibrary>();
		}
	}

	public class GearLibrary : SimpleLibrary<GearTemplate>
	{
		private const string TemplatesFilePath = "gear.json";

		public GearLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
