/*
 * Builds the "offer_disable" request; the constructor replaces the initial empty args with one
 * holding the offer id under "id".
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMOfferDisable : SMBase
    {
		public const string CommandName = "offer_disable";
		
		public Dictionary<string,object> args = new Dictionary<string,object>();
		
		public SMOfferDisable(string offerId)
			: base(CommandName)
		{
			args = new Dictionary<string,object>{
				{"id",offerId}
            };
		}
    }
}
