/*
 * Clan commands for search, profiles, the store, join requests, invites, events, wars, the stash,
 * ladders and hero donations. Most build a readonly args dictionary keyed by wire names, a few use
 * a small nested args class with typed fields, and several send only the command name. The two
 * search commands treat empty input differently: clan search always sends every key, while player
 * search leaves out keys whose value is zero, negative or empty. Constructors that parse text,
 * such as SMClanStoreBuy, throw on bad input before a message exists.
 */
using System.Collections.Generic;

namespace Data.Server.Clan
{
    public class SMClanSearch : SMUserInfo
    {
        public const string CommandName = "clan_search";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// Adds all six keys unconditionally, even when region or name is null or a number is zero.
        /// The name parameter travels under "clan_name".
        /// </summary>
        public SMClanSearch(int rating, int size, string region, int page, string name, int available) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("rating", rating);
            args.Add("size", size);
            args.Add("region", region);
            args.Add("page", page);
            args.Add("available", available);
            args.Add("clan_name", name);
        }
    }
    
    public class SMCPlayersSearch : SMUserInfo
    {
        public const string CommandName = "users_info_search";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// page is always sent. rating, power and notMember are sent only when above zero, and name
        /// only when non-empty, so zero, negative, null or "" leaves the key out. For example, (0,
        /// 500, 1, "", 1) gives {page: 1, power: 500, is_not_clan_member: 1}.
        /// </summary>
        public SMCPlayersSearch(int rating, int power, int page, string name, int notMember) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("page", page);

            if (rating > 0)
                args.Add("rating", rating);
            if (power > 0)
                args.Add("power", power);
            if (notMember > 0)
                args.Add("is_not_clan_member", notMember);
            if (!string.IsNullOrEmpty(name))
                args.Add("name", name);
        }
    }
    
    
    public class SMGetClanProfile : SMUserInfo
    {
        public const string CommandName = "clan_get_profile";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// Wraps the single id in a one-element list under "clan_ids", the same key and shape
        /// SMLoadClanInfo uses for several ids.
        /// </summary>
        public SMGetClanProfile(string clan_id) : base(CommandName)
        {
            args = new Dictionary<string, object>()
            {
                {"clan_ids", new List<string>(){clan_id}}
            };
        }
    }
    
    public class SMClanStoreBuy : SMBase
    {
        public const string CommandName = "clan_store_buy";

        public StoreBuyArgs args = null;
        
        /// <summary>
        /// productId must be decimal integer text. int.Parse throws ArgumentNullException on null,
        /// FormatException on non-numeric text and OverflowException outside int range, so a bad id
        /// fails inside the constructor.
        /// </summary>
        public SMClanStoreBuy(string productId) : base(CommandName)
        {
            args = new StoreBuyArgs()
            {
                product_idx = int.Parse(productId)
            };
        }

        public class StoreBuyArgs
        {
            public int product_idx = 0;
        }
    }
    
    public class SMClanApplyRequest : SMBase
    {
        public const string CommandName = "clan_apply_request";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// The id passed as user_id is sent under "request_id"; SMClanRejectRequest does the same.
        /// </summary>
        public SMClanApplyRequest(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("request_id", user_id);
        }
    }
    
    
    public class SMClanRejectRequest : SMBase
    {
        public const string CommandName = "clan_reject_request";

        public readonly Dictionary<string, object> args;

        public SMClanRejectRequest(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("request_id", user_id);
        }
    }
    
    public class SMClanEventActivate : SMBase
    {
        public const string CommandName = "clan_event_activate";

        public EventActivateArgs args = null;
        
        /// <summary>
        /// The activate and claim-reward commands carry only the event ident, each in its own
        /// one-field nested args class rather than a dictionary.
        /// </summary>
        public SMClanEventActivate(string ident) : base(CommandName)
        {
            args = new EventActivateArgs()
            {
                event_ident = ident
            };
        }

        public class EventActivateArgs
        {
            public string event_ident = null;
        }
    }
    
    public class SMClanEventClaimReward : SMBase
    {
        public const string CommandName = "clan_event_claim_rewards";

        public EventClaimArgs args = null;
        
        public SMClanEventClaimReward(string ident) : base(CommandName)
        {
            args = new EventClaimArgs()
            {
                event_ident = ident
            };
        }

        public class EventClaimArgs
        {
            public string event_ident = null;
        }
    }

    public class SMGetClanCandidates : SMBase
    {
        public const string CommandName = "clan_get_candidates";

        public SMGetClanCandidates() : base(CommandName)
        {
        }
    }
    
    public class SMClanInviteUser : SMBase
    {
        public const string CommandName = "clan_invite";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// Invite names the user under "target_id", while the apply and reject commands that follow
        /// name the clan under "clan_id".
        /// </summary>
        public SMClanInviteUser(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("target_id", user_id);
        }
    }
    
    
    public class SMClanApplyInvite : SMBase
    {
        public const string CommandName = "clan_invite_apply";

        public readonly Dictionary<string, object> args;

        public SMClanApplyInvite(string clan_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("clan_id", clan_id);
        }
    }
    
    public class SMClanRejectInvite : SMBase
    {
        public const string CommandName = "clan_invite_reject";

        public readonly Dictionary<string, object> args;

        public SMClanRejectInvite(string clan_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("clan_id", clan_id);
        }
    }
    
    public class SMClanInitWar : SMBase
    {
        public const string CommandName = "clan_init_war";

        public ClanInitWarArgs args = null;

        /// <summary>
        /// Puts clan_id and time into a typed ClanInitWarArgs object instead of a dictionary; both
        /// fields default to null and 0 when left unset.
        /// </summary>
        public SMClanInitWar(string clan_id, int time) : base(CommandName)
        {
            args = new ClanInitWarArgs()
            {
                clan_id = clan_id,
                time = time
            };
        }

        public class ClanInitWarArgs
        {
            public string clan_id = null;
            public int time = 0;
        }
    }
    
    public class SMClanWarCancelBattle : SMBase
    {
        public const string CommandName = "clan_war_cancel_battle";
        public Dictionary<string, object> args;
        
        public SMClanWarCancelBattle(string battleId) : base(CommandName)
        {
            args = new Dictionary<string, object>(){{"battle_id", battleId}};
        }
    }
    
    public class SMClaimStash : SMBase
    {
        public const string CommandName = "clan_stash_claim_salary";
        
        public SMClaimStash() : base(CommandName)
        {
        }
    }
    
    public class SMEditStashSetting : SMBase
    {
        public const string CommandName = "clan_stash_edit_settings";
        public readonly Dictionary<string, object> args;
        
        /// <summary>
        /// The four shares are floats, boxed to object in args. The clan_assistant parameter goes
        /// under "clan_first_assistant", and the other three go under their own names.
        /// </summary>
        public SMEditStashSetting(float clan_leader, float clan_assistant, float
            clan_officer, float clan_member) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("clan_leader", clan_leader);
            args.Add("clan_first_assistant", clan_assistant);
            args.Add("clan_officer", clan_officer);
            args.Add("clan_member", clan_member);
        }
    }
    
    /// <summary>
    /// The ladder commands carry nothing beyond the command name and, like the search commands,
    /// derive from SMUserInfo.
    /// </summary>
    public class SMClanLadder : SMUserInfo
    {
        public const string CommandName = "clan_ladder";
        
        public SMClanLadder() : base(CommandName)
        {
        }
    }
    
    public class SMClanDailyLadder : SMUserInfo
    {
        public const string CommandName = "clan_daily_ladder";
        
        public SMClanDailyLadder() : base(CommandName)
        {
        }
    }
    
    public class SMInitRequest : SMBase
    {
        public const string CommandName = "clan_init_hero_request";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// Sends only a hero_id; SMDonateHero instead sends a request_id together with an integer
        /// count.
        /// </summary>
        public SMInitRequest(string hero_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("hero_id", hero_id);
        }
    }
    
    public class SMDonateHero : SMBase
    {
        public const string CommandName = "clan_donate_hero";

        public readonly Dictionary<string, object> args;

        public SMDonateHero(string request_id, int count) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("request_id", request_id);
            args.Add("count", count);
        }
    }
}
