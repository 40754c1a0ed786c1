/*
 * Offer data. PlayerOffers groups offers into four string-keyed buckets. Each OfferData holds
 * rewards, timing and an optional map of per-option states. OfferDataClient and SplashData carry
 * display settings. An offer with an options map counts as a pack, and each option tracks its own
 * purchase flag, product and rewards.
 */
using System.Collections.Generic;
using Game.Auxiliary;
using GameGUI;

namespace Data.GameObjects
{
    public class PlayerOffers
    {
        public Dictionary<string, OfferData> current;
        /// <summary>
        /// on_coldown is the field name as it stands.
        /// </summary>
        public Dictionary<string, OfferData> on_coldown;
        public Dictionary<string, OfferData> chest;
        public Dictionary<string, OfferData> power_up;

        public int action_id;
        public int group_id;
    }

    public class OfferData
    {
        public string id;
        public string ident;
        public string product_id;
        public RecompenseHelper rewards;
        public int duration; //moments when it ends after started
        public int no_timer_duration; //moments when it ends after started and player has no offers on timer
        public long started_at;
        public string type;
        public Dictionary<string, OptionState> options;
        public int is_last_chance;
        public bool is_buyed;
        public OfferDataClient client;

        /// <summary>
        /// Adds duration straight to started_at, so both must use the same unit. For example,
        /// started_at 1000 with duration 3600 gives 4600. no_timer_duration is not used here.
        /// </summary>
        public long ends_at
        {
            get { return started_at + duration; }
        }

        /// <summary>
        /// Any non-null options map makes the offer a pack, even an empty one.
        /// </summary>
        public bool is_pack
        {
            get { return options != null; }
        }
    }

    public class OptionState
    {
        /// <summary>
        /// is_buyed is an int here but a bool in OfferData.
        /// </summary>
        public int is_buyed;
        public string product_id;
        public RecompenseHelper rewards;
    }

    public class OfferDataClient
    {
        public string icon;
        public string picture;
        public int discount_rate;
        public string title_loc;
        public string description_loc;
        public Dictionary<string, OptionStateClient> options;
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<SplashData> splashes = new List<SplashData>{};
    }

    public class OptionStateClient
    {
        public string title_loc;
        public string description_loc;
        public string picture;
        public int discount_rate;
        public List<SplashData> splashes = new List<SplashData>{};
    }

    public class SplashData
    {
        public string image;
        public string text;
        public List<float> textOffset;
        public List<float> size;
        public List<float> anchor;
        public SplashColorSet color;
        /// <summary>
        /// Defaults to 1, so a splash is unscaled unless this is set.
        /// </summary>
        public float scale = 1f;
    }
}
