/*
 * Catalogue file contents: the directory of quest files and the refresh price.
 */
using Game.Auxiliary;

namespace Game.Quest
{
	class QuestCatalogue
	{
		public string dir = string.Empty;
		public RecompenseHelper daily_refresh_price;
	}
}
