/*
 * Carries one read-only snapshot of faction event data into the window: the current milestone, the
 * faction, per-milestone goal dictionaries, progress counters, rewards, offer products and tier
 * settings. The constructor copies references only, so the lists and dictionaries stay shared with
 * whoever built them.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game.FactionEvent;
using Game.Store;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventInfoWrapper
    {
        public readonly int milestone;
        public readonly GOHeroFaction faction;
        /// <summary>
        /// Indexed by tab, and each goal's target is compared with the same key in the previous
        /// entry.
        /// </summary>
        public readonly List<Dictionary<string, GOFactionMilestoneData>> milestones;
        public readonly Dictionary<string, int> counters;
        public readonly List<GOFactionRewardData> rewards;
        public readonly List<Dictionary<string, ProductWrapper>> offerProducts;
        public readonly FactionEventSettings.FactionTierData settings;

        public FactionEventInfoWrapper(
            int milestone, GOHeroFaction faction, List<Dictionary<string, GOFactionMilestoneData>> milestones, 
            Dictionary<string, int> counters, List<GOFactionRewardData> rewards, List<Dictionary<string, ProductWrapper>> offerProducts,
            FactionEventSettings.FactionTierData settings)
        {
            this.milestone = milestone;
            this.faction = faction;
            this.milestones = milestones;
            this.counters = counters;
            this.rewards = rewards;
            this.offerProducts = offerProducts;
            this.settings = settings;
        }
    }
}
