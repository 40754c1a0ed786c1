/*
 * Builds the "hero_consume_inventory" request for one hero.
 */
namespace Data.Server.Game
{
    public class SMHeroConsumeItem : SMBase
    {
		public const string CommandName = "hero_consume_inventory";
		
		public string id;
		public string inventory;
		public int n;


        /// <summary>
        /// receiver becomes id, itemName becomes inventory and itemNumber becomes n.
        /// </summary>
        public SMHeroConsumeItem(string receiver, string itemName, int itemNumber)
            : base(CommandName) {
			id = receiver;
			inventory = itemName;
			n = itemNumber;
        }
    }
}
