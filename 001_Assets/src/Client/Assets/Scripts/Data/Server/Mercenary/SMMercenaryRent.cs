/*
 * Builds the "mercenary_rent" request with hero id and price, using the same "user_price" key as
 * SMMercenaryChangePrice.
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryRent : SMBase {
        public const string CommandName = "mercenary_rent";

        public readonly Dictionary<string, object> args;

        public SMMercenaryRent(string hero_id, int userPrice)
            : base(CommandName) {
            args = new Dictionary<string, object> {
                {"hero_id", hero_id},
                {"user_price", userPrice},
            };
        }
    } // SMMercenaryRent
}  // Data.Server.Mercenary
