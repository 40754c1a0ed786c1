/*
 * Builds the "mercenary_change_price" request, whose args, set only in the constructor, carry the
 * hero id and the new price under "user_price".
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryChangePrice : SMBase {
        public const string CommandName = "mercenary_change_price";
        public readonly Dictionary<string, object> args;

        public SMMercenaryChangePrice(
            string hero_id, int price
        ) : base(CommandName) {
            args = new Dictionary<string, object> {
                {"hero_id", hero_id},
                {"user_price", price},
                };
        }
    } // SMMercenaryChangePrice
}  // Data.Server.Mercenary
