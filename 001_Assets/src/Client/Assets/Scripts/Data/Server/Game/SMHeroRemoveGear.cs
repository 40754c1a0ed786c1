/*
 * Builds the "hero_remove_gear" request; like SMHeroAddGear it names hero, slot and gear type, and
 * it adds a mode.
 */
namespace Data.Server.Game
{
	public class SMHeroRemoveGear : SMBase
	{
		public const string CommandName = "hero_remove_gear";
		
		public string id;
		public int slot;
		public string gear_type;
		public string mode;
		
		public SMHeroRemoveGear(string id, int slot, GameObjects.GOInventoryType gear_type, destoryGearType mode)
			: base(CommandName)
		{
			this.id = id;
			this.slot = slot;
			this.gear_type = gear_type.ToString();
			// Both gear_type and mode are stored as their ToString() text.
			this.mode = mode.ToString();
		}
	}
}
