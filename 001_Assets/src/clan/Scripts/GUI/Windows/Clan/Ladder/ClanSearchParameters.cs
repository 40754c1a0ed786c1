/*
 * Clan ladder search filters; null minimums are sent to the search as zero.
 */
namespace GameGUI.Windows.Clan
{
	public class ClanSearchParameters
	{
		public string name;
		public string country;
		public int? members_from;
		public int? points_from;
	}
}
