/*
 * Registers AvatarLibrary as the ISimpleLibrary of AvatarTemplate. The library only passes the
 * avatars.json path, together with the log and disk storage, to its SimpleLibrary base.
 */
using Core;
using Platform.Storage;

namespace Game.Avatar
{
	public class AvatarLibraryServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISimpleLibrary<AvatarTemplate>, AvatarLibrary>();
		}
	}

	public class AvatarLibrary : SimpleLibrary<AvatarTemplate>
	{
		private const string TemplatesFilePath = "avatars.json";

		public AvatarLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
