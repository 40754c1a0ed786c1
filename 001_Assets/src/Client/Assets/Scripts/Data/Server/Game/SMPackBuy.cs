/*
 * Builds the "pack_buy" request carrying one id.
 */
namespace Data.Server.Game
{
    public class SMPackBuy : SMBase
    {
        public const string CommandName = "pack_buy";
		
        public string id;

		public SMPackBuy(string id) : base(CommandName) {
			this.id = id;
        }
    }
}
