/*
 * Builds the "mercenary_list_to_rent" request; the market id goes under "market_ident", not the
 * "market_id" key used by SMMercenaryHire.
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryListToRent : SMBase {
        public const string CommandName = "mercenary_list_to_rent";

        public readonly Dictionary<string, object> args;

        public SMMercenaryListToRent(string marketId) : base(CommandName) {
            args = new Dictionary<string, object> {
                {"market_ident", marketId},
            };
        }
    } // SMMercenaryListToRent
}  // Data.Server.Mercenary
