/*
 * Supplies PvP building templates, read by SimpleLibrary from pvp_buildings.json on disk.
 */
using Platform.Storage;

namespace Game.PvP.Building
{
	public class PvPBuildingsLibrary : SimpleLibrary<PvPBuildingTemplate>
	{
		private const string TemplatesFilePath = "pvp_buildings.json";

		public PvPBuildingsLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
