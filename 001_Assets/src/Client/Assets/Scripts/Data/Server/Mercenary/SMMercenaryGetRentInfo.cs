/*
 * Builds the "mercenary_get_info" request from pairs of holder id and hero id, sent as an array of
 * small dictionaries under "mercs".
 */
namespace Data.Server.Mercenary {
    using System.Collections.Generic;

    public class SMMercenaryGetRentInfo : SMBase {
        public const string CommandName = "mercenary_get_info";
        public readonly Dictionary<string, object> args;

        public SMMercenaryGetRentInfo(List<KeyValuePair<long, string>> holderHeroes)
            : base(CommandName) {

            // One dictionary per pair, in list order: [(5, "h1")] becomes mercs = [{holder_id: 5,
            // hero_id: "h1"}]; an empty list gives an empty array, and holder_id stays a long.
            Dictionary<string, object>[] pairs
                = new Dictionary<string, object>[holderHeroes.Count];

            for (int i = 0; i < holderHeroes.Count; ++i) {
                var entry = holderHeroes[i];
                pairs[i] = new Dictionary<string, object>{
                    { "holder_id", entry.Key },
                    { "hero_id", entry.Value },
                };
            }

            args = new Dictionary<string, object> {
                {"mercs", pairs},
            };
        }
    } // SMMercenaryGetRentInfo
}  // Data.Server.Mercenary
