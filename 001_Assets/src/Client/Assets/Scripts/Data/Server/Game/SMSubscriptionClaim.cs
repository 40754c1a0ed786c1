/*
 * Builds the "subscription_claim" request whose args hold one entry, "ident".
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMSubscriptionClaim : SMBase
    {
		public const string CommandName = "subscription_claim";
		
        public Dictionary<string, object> args = new Dictionary<string, object>();

		public SMSubscriptionClaim(string ident) : base(CommandName) {
            // Replaces the empty dictionary made by the field initializer.
            args = new Dictionary<string, object> {
                {"ident", ident}
            };
		}
	}
}
