/*
 * Builds the "mercenary_hire" request from a count, hero, holder, price and market.
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryHire : SMBase {
        public const string CommandName = "mercenary_hire";
        public readonly Dictionary<string, object> args;

        public SMMercenaryHire(
            int fireCount, string hero_id, string holder_id, int price, string marketId
        ) : base(CommandName) {
            // fireCount is sent as "count" and marketId as "market_id"; holder_id is a string
            // here, though SMMercenaryGetRentInfo sends it as a long.
            args = new Dictionary<string, object> {
                {"count", fireCount},
                {"hero_id", hero_id},
                {"holder_id", holder_id},
                {"price", price},
                {"market_id", marketId},
            };
        }
    } // SMMercenaryHire
}  // Data.Server.Mercenary
