/*
 * Builds the "booster_buy" request: the constructor passes the command name to SMBase and keeps
 * the given id.
 */
namespace Data.Server.Game
{
    public class SMBoosterBuy : SMBase
    {
        public const string CommandName = "booster_buy";
		
        public string id;

		public SMBoosterBuy(string id) : base(CommandName) {
			this.id = id;
        }
    }
}
