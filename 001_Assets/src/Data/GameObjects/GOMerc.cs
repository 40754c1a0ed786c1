/*
 * Plain data types for the mercenary feature: rental events, markets, hire rewards, and the
 * records used to list, hire, rent, filter and sum up market heroes. The snake_case types nest
 * their data under string keys, while the GO-suffixed types use camelCase fields. No type here has
 * logic; each is fields only.
 */
using System.Collections.Generic;
using Common;
using Game.Auxiliary;
using JetBrains.Annotations;
using UnityEngine;

namespace Data.GameObjects {
    public class Mercenary {
        /// <summary>
        /// Two levels of string keys, with a MercHeroInfo at each leaf.
        /// </summary>
        public Dictionary<string, Dictionary<string, MercHeroInfo>> merc_info;
        public Dictionary<string, MarketInfo> markets;
    }

    public class MercenaryInfo {
    }

    public class MercenaryEvent {
        public int id;
        public long started_at;
        public long expired_at;
        public string l10n_key;
        public int rent_limit;
        public int hire_limit;
        public SchedulerStatus status;

        /// <summary>
        /// The values are typed only as object, so anyone reading them must cast.
        /// </summary>
        public Dictionary<string, object> markets;
        public Dictionary<string, MercHeroInfo> rent_list;
        public int hired;
    }

    public class MercenaryReward {
        public RecompenseHelper reward;
        public int event_id;
        public int hire_count;
        public int comission;

        /// <summary>
        /// Each list entry maps a string key to another string-keyed map whose values are
        /// MercHeroPerson counts and hire rewards.
        /// </summary>
        public List<Dictionary<string, Dictionary<string, MercHeroPerson>>> reward_detail;
    }

    public class MercHeroInfo {
        public string market;
        public int hire_count;
        public PlayerHero hero;
        /// <summary>
        /// Held as a plain list of ints; nothing here enforces how many entries it has or their
        /// order.
        /// </summary>
        public List<int> price_range;
        public int battles_left;
        public float rent_price;
    }

    public class MercHeroPerson {
        public int count;
        public float hire_reward;
    }

    public class MarketInfo {
        public Dictionary<string, int> list_to_rent;
    }

    public class MarketItemGO {
        public string id;
        public MarketType type;
        public int rentLimit;
        public int minMarketWeight;
        public MarketStatus status;

        /// <summary>
        /// These four collection values default to -1 rather than 0 until assigned.
        /// </summary>
        public int fromHeroCollection = -1;
        public int toHeroCollection = -1;
        public int minHeroCollection = -1;
        public int myHeroCollection = -1;
    }

    public class HireHeroGO {
        public string id;
        public string eventId;
        public string holderId;
        public string heroId;
        public PlayerHero hero;
    }

    public class RentHeroGO {
        public float minPrice;
        public float maxPrice;
        public float currentPrice;
        public float fairPrice;
        public float winPrice;

        public PlayerHero hero;
        public int currentFight;
        public int maxFight;
    }

    public class MarketHeroGO {
        public float price;
        public PlayerHero hero;
        public string name;
        public int battles_left;
    }

    public class MarketShortKey {
        /// <summary>
        /// holderId is a long here but a string in HireHeroGO, so moving a value between the two
        /// needs a conversion.
        /// </summary>
        public long holderId;
        public string heroId;
        public int weight;
        public float price;
        public int level;
    }

    public class MarketFilter {
        /// <summary>
        /// Both lists start empty, not null, and the numeric limits start at 0.
        /// </summary>
        public List<string> factions = new List<string>();
        public List<string> rarity = new List<string>();
        public string marketId;
        public int minWeight;
        public int minLevel;
        public float maxPrice;
    }

    public class MercEndHeroGO {
        public GOHero hero;
        public int allFights;
        public int leftFights;
        public int gold;

        public List<MercEndPersonGO> persons;
    }

    public class MercEndPersonGO {
        public string id;
        public int fights;
        public int gold;
    }
}
