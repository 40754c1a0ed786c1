/*
 * Registers MercenaryLibrary as the IMercenaryLibrary service; the library reads mercenary.json
 * through disk storage in its constructor and exposes the parsed MercenaryTemplate, which
 * MercenaryModel consults for level and market settings.
 */
using Platform;
using Platform.Storage;
using Common;
using Data.GameObjects;
using Core;
using Server;


namespace Game.Mercenary
{
	public class MercenaryLibraryServiceInitializer : IServiceInitializer {
		public void registerServices(IIoC ioc) {
			ioc.register<IMercenaryLibrary, MercenaryLibrary>();
		}
	}

	/// <summary>
	/// Класс загрузки и доступа к данным из mercenary.json
	/// </summary>
	public class MercenaryLibrary : IMercenaryLibrary
	{
		public MercenaryLibrary (ILog log, ISimpleDiskStorage simpleStorage)
		{
			const string FilePath = "mercenary.json";
			mercTemplate = simpleStorage.readObject<MercenaryTemplate>(FilePath);
		}
			
		public MercenaryTemplate mercTemplate { get; private set;}
	}
}
