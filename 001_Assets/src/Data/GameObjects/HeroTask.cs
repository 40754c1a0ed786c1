/*
 * Hero tasks: active tasks keyed by string, each with a status, timing, team requirement slots and
 * rewards. The extension methods test whether a PlayerHero fits one HeroRequirement slot.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Data.GameObjects {
    [UsedImplicitly]
    public class HeroTasks {
        public Dictionary<string, HeroTaskData> active;
    }

    [UsedImplicitly]
    public class HeroTaskData {
        public string ident;
        public Status status;
        public int duration;
        public long ending_at;
        public int bonus;
        public List<HeroRequirement> team;
        public List<string> run_team;
        public float req_weight;
        public Game.Auxiliary.RecompenseHelper base_rewards;
        public Game.Auxiliary.RecompenseHelper bonus_rewards;

        public class Localization {
            public string title;
            public string description;
        }

        public Localization l10n;
        public string picture;
        public GOHeroRarity rarity;
        public bool is_skippable;
        public float skip_cost;
        public string skip_currency;

        public enum Status {
            open,
            run,
            complete
        }
    }

    [UsedImplicitly]
    public class HeroRequirement {
        public GOHeroRarity hero_rarity;
        public string hero_faction;
    }

    public static class HeroRequirementExtension {
        private const string AnyFaction = ":any";

        /// <summary>
        /// A hero meets a requirement when its faction matches, unless the requirement accepts any
        /// faction, and its rarity equals hero_rarity. Rarity is checked every time. Example: a
        /// requirement with an empty faction and rarity X accepts any hero of rarity X.
        /// playerHero.goHero must be non-null, because it is read on every path.
        /// </summary>
        public static bool meets(this PlayerHero playerHero, HeroRequirement requirement) {
            if (!requirement.anyFaction()) {
                // Compares against the enum member's name as a string, so hero_faction must spell
                // that name exactly, including case.
                if (requirement.hero_faction != playerHero.goHero.Faction.ToString()) return false;
            }

            if (requirement.hero_rarity != playerHero.goHero.Rarity) return false;
            return true;
        }

        /// <summary>
        /// Null, an empty string or the :any marker all mean there is no faction constraint.
        /// </summary>
        public static bool anyFaction(this HeroRequirement requirement) {
            var faction = requirement.hero_faction;
            return string.IsNullOrEmpty(faction) || faction == AnyFaction;
        }
    }
}
