/*
 * SimpleLibrary of PvP ship templates, given pvp_ships.json as its file path together with the log
 * and disk storage.
 */
using Platform.Storage;

namespace Game.Ship
{
	public class PvPShipsLibrary : SimpleLibrary<PvPShipsTemplate>
	{
		private const string TemplatesFilePath = "pvp_ships.json";

		public PvPShipsLibrary(ILog log, ISimpleDiskStorage simpleStorage) : base(log, simpleStorage, TemplatesFilePath)
		{
		}
	}
}
