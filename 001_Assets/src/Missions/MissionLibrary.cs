/*
 * Binds the generic directory library to mission templates and a library catalogue, passing the
 * log, both storages and the missions.json path to its base.
 */
using Core;
using Common;
using Platform;
using Platform.Storage;
using Data.GameObjects;

namespace Game.Mission
{
	public class MissionLibrary: DirectoryLibrary<GOMissionTemplate, LibraryCatalogue>
	{
		const string TemplatesFilePath = "missions.json";

		public MissionLibrary(ILog log, ISimpleDiskStorage simpleStorage, IWritableStorage writableStorage) : base(log, simpleStorage, writableStorage, TemplatesFilePath) {}
	}
}
