/*
 * Builds the "hero_enhance" request from a hero id and a currency string.
 */
namespace Data.Server.Game
{
	public class SMHeroEnhance : SMBase
	{
		public const string CommandName = "hero_enhance";
		
		public string id;
		public string currency;
		
		public SMHeroEnhance(string id, string currency)
			: base(CommandName) {
			this.id = id;
			this.currency = currency;
		}
	}
}
