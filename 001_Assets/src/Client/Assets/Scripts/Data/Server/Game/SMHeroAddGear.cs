/*
 * Builds the "hero_add_gear" request, naming the hero, the slot, the gear's inventory type and the
 * gear id.
 */
namespace Data.Server.Game
{
    public class SMHeroAddGear : SMBase
    {
        public const string CommandName = "hero_add_gear";

        public string id;
        public int slot;
        public string gear_type;
        public string gear_id;

        public SMHeroAddGear(string id, int slot, GameObjects.GOInventoryType gear_type, string gear_id)
            : base(CommandName)
        {
            this.id = id;
            this.slot = slot;
            // The inventory type is sent as its ToString() text rather than as the value itself.
            this.gear_type = gear_type.ToString();
            this.gear_id = gear_id;
        }
    }
}
