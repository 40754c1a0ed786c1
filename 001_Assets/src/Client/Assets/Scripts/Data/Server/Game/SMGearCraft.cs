/*
 * Builds the "gear_craft" request; the int tier is stored as text, so tier 3 becomes "3".
 */
namespace Data.Server.Game
{
	public class SMGearCraft : SMBase
	{
		public const string CommandName = "gear_craft";
		
		public string id;
		public string tier;
		
		public SMGearCraft(string id, int tier)
			: base(CommandName)
		{
			this.id = id;
			this.tier = tier.ToString();
		}
	}
}
