/*
 * Builds the "mercenary_prepare" request, with the hero id as the only entry of args.
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryPrepare : SMBase {
        public const string CommandName = "mercenary_prepare";
        public readonly Dictionary<string, object> args;

        public SMMercenaryPrepare(string hero_id)
           : base(CommandName) {
            args = new Dictionary<string, object> {
                {"hero_id", hero_id},
                };
        }
    } // SMMercenaryPrepare
}  // Data.Server.Mercenary
