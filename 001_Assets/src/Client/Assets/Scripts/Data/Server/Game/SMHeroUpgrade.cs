/*
 * Builds the "hero_upgrade" request; the constructor overwrites the false default of paid with
 * isPaid.
 */
namespace Data.Server.Game
{
	public class SMHeroUpgrade : SMBase
	{
		public const string CommandName = "hero_upgrade";
		
		public string id;
		public bool paid = false;
		
		public SMHeroUpgrade(string receiver, bool isPaid)
			: base(CommandName) {
			id = receiver;
			paid = isPaid;
		}
	}
}
