/*
 * Server data shapes for the faction event. The event carries a status, time bounds, the current
 * milestone, counters per goal and its tier; tiers hold milestones of goals and a reward per
 * milestone. Derived members compute the duration, the faction enum and the running status. Others
 * check whether free, premium or real-money rewards remain for the reward before cur_milestone.
 */
using Game.Auxiliary;
using Game.Requirements;
using System.Collections.Generic;

namespace Data.GameObjects
{
    public class GOFactionEventConstants
    {
        public static readonly string goal_hero_dodge = "hero_dodge";
        public static readonly string goal_faction_male_block = "faction_male_block";
        public static readonly string goal_hero_death_aoe_kills = "hero_death_aoe_kills";
        public static readonly string goal_hero_oneshot = "hero_oneshot";
        public static readonly string goal_hero_poison_kills = "hero_poison_kills";
        public static readonly string goal_hero_faction_crit = "hero_faction_crit";
        public static readonly string goal_hero_free_attack_aoe_hit = "hero_free_attack_aoe_hit";
    }

    public class GOFactionEvent
    {
        public long id;
        public string faction;
        public string status;
        public long started_at;
        public long expired_at;
        public int cur_milestone;
        /// <summary>
        /// In the timestamps' own units; example: started 1000 and expired 4600 give 3600.
        /// </summary>
        public long duration { get { return expired_at - started_at; } }

        public Dictionary<string, int> counters = new Dictionary<string, int>();
        public GOFactionTier tier;

        public RecompenseHelper free_reward;

        public GOHeroFaction getFaction()
        {
            return Common.Utils.tryParseEnum<GOHeroFaction>(faction);
        }

        public bool isRun()
        {
            // Both "run" and "active" count as running; any other status, including null, does
            // not.
            return status == "run" || status == "active";
        }

        /// <summary>
        /// Counts as available exactly while the server sends a free reward.
        /// </summary>
        public bool freeRewardAvalible { get { return free_reward != null; } }

        public bool premRewardAvalible
        {
            get
            {
                // Uses the reward at index cur_milestone - 1, so cur_milestone 2 reads rewards[1];
                // 0, a null list or a value past the count give false.
                if (tier == null || tier.rewards == null || cur_milestone <= 0 || tier.rewards.Count < cur_milestone)
                    return false;

                GOFactionRewardData reward = tier.rewards[cur_milestone - 1];
                if (reward == null || reward.offer_for_prem == null)
                    return false;
                // Stays available until the server marks the premium offer bought.
                return !reward.offer_for_prem.is_buyed;
            }
        }

        public bool offerRewardAvalible
        {
            get
            {
                // Same index rule as the premium check, applied to the real-money offer.
                if (tier == null || tier.rewards == null || cur_milestone <= 0 || tier.rewards.Count < cur_milestone)
                    return false;

                GOFactionRewardData reward = tier.rewards[cur_milestone - 1];
                if (reward == null || reward.offer_for_real == null)
                    return false;
                return !reward.offer_for_real.is_buyed;
            }
        }

    }

    public class GOFactionTier
    {
        public int tier;
        public List<Requirement> reqs = new List<Requirement>();
        public Dictionary<string, float> modifiers = new Dictionary<string, float>();
        public List<Dictionary<string, GOFactionMilestoneData>> milestones = new List<Dictionary<string, GOFactionMilestoneData>>();
        /// <summary>
        /// Has no initializer, so it may be null; the reward checks above test for that.
        /// </summary>
        public List<GOFactionRewardData> rewards;
    }

    public class GOFactionMilestoneData
    {
        public int goal;
        public bool done;
        public RecompenseHelper reward;
    }

    public class GOFactionRewardData
    {
        public RecompenseHelper free; 
        public GOFactionRewardForPremData offer_for_prem;
        public OfferData offer_for_real;
    }

    public class GOFactionRewardForPremData
    {
        public bool is_buyed;
        public RecompenseHelper reward;
        public RecompenseHelper price;
    }
}
