/*
 * Clan data models. Most types are plain field bags whose snake_case names line up with the fields
 * they are filled from. GOClanMeta wraps a GOClanInfo for ladder rows and forwards several of its
 * fields. It also fills player-related data through ClanGOHelper when built from an info object.
 * InviteReasonExtentions maps invite refusal reasons to tooltip keys. The logs, wars, events,
 * requests and stash types nest inside GOClan or stand alone as view data.
 */
using System.Collections.Generic;

namespace Data.GameObjects.Clan
{
    public static class InviteReasonExtentions
    {
        /// <summary>
        /// Four known reasons map to fixed tooltip keys. Any other value falls back to the enum
        /// member's name, so a newly added reason still yields a non-null key without a matching
        /// tooltip entry.
        /// </summary>
        public static string getToolTipKey(this InviteReason reason)
        {
            switch (reason)
            {
                case InviteReason.clanFull: return "invite_unable_full_clan";
                case InviteReason.alreadyInvited: return "invite_unable_already_invite";
                case InviteReason.clanInWar: return "clan_in_war";
                case InviteReason.youngUser: return "invite_unable_young_user";
                default: return reason.ToString();
            }
        }
    }

    /// <summary>
    /// One clan entry for ladder or list display. It combines the raw clan info with computed view
    /// state such as position, war state, cooldowns and a separator string.
    /// </summary>
    public class GOClanMeta
    {
        public GOClanInfo clanInfo;
        public int position;
        public int memberMaxSize;
        public bool isPlayerClan;
        public JoinReason joinState;
        public ClanWarState clanWarState;
        public long curentCooldown;
        public string separatorStr;
        public int power_delta;
        public Dictionary<string, League.CooldownData> cooldowns = new Dictionary<string, League.CooldownData>();
        public League.WarData war;

        // поля клана для рейтинга (ClanLadderElement)
        public string id => clanInfo.id;
        /// <summary>
        /// These forwarding properties read clanInfo on every access. After the parameterless
        /// constructor clanInfo is null, so it must be assigned before any of them is read, or a
        /// NullReferenceException follows.
        /// </summary>
        public int user_count => clanInfo.size;
        public int? min_power => clanInfo.min_power;
        public int min_rating => clanInfo.min_rating;
        public ClanType type => clanInfo.type;

        public GOClanMeta() { }

        /// <summary>
        /// Requires ClanGOHelper.playerClanData and its settings to be set. memberMaxSize comes
        /// from those player clan settings, not from the passed info. isPlayerClan is decided once
        /// here and is not refreshed later.
        /// </summary>
        public GOClanMeta(GOClanInfo _clanInfo)
        {
            clanInfo = _clanInfo;
            isPlayerClan = ClanGOHelper.isPlayerInClanById(clanInfo.id);
            memberMaxSize = ClanGOHelper.playerClanData.settings.size;
        }
    }

    public class InviteInfo
    {
        public RequestStatus status;
    }

    public class RequestLogInfo
    {
        public string init_at;
        public RequestStatus status;
    }

    public class InviteLogs
    {
        private List<InviteLogInfo> logInfo;
    }

    public class InviteLogInfo
    {
        public string user_id;
        public RequestStatus status;
        public string init_at;
    }

    /// <summary>
    /// Full state of one clan as a set of string-keyed dictionaries and lists. None of these
    /// collections has an initializer, so each stays null until filled.
    /// </summary>
    public class GOClan
    {
        public string id;
        public GOInnerClanInfo info;
        public GOClanStore store;
        public Dictionary<string, GOClanMemberInfo> members;
        public Dictionary<string, GOClanRequestInfo> requests;
        public Dictionary<string, RequestData> requests_finalize;
        public List<string> candidates;
        public Dictionary<string, InviteInfo> invites;
        public List<InviteLogInfo> invites_log;
        public Dictionary<string, RequestLogInfo> join_request_history;
        public Dictionary<string, GOClanEvent> events;
        public Dictionary<string, GOClanEvent> events_finished;
        public Dictionary<string, GOClanWar> wars;
        public Dictionary<string, long> cooldowns;
        public RequestStorage requests_hero_storage;
        public ClanState state;
        public Stash stash;
    }

    /// <summary>
    /// One war between two clans, named by attacker and defender strings. Start and end times are
    /// kept as strings, and per-side details sit in data.
    /// </summary>
    public class GOClanWar
    {
        public string attacker;
        public string defender;
        public ClanWarStatus status;
        public GOClanWarData data;
        public string started_at;
        public string ended_at;
    }

    public class GOClanWarData
    {
        public GOClanWarSide attackers;
        public GOClanWarSide defenders;
        public GOClanWarResult result;
    }

    /// <summary>
    /// Participants of one war side keyed by string, plus an ordered list of strings in vector.
    /// </summary>
    public class GOClanWarSide
    {
        public Dictionary<string, GOClanWarUser> users;
        public List<string> vector;
    }

    public class GOClanWarUser
    {
        public string rank;
        public int on_battle;
        public int is_attacker;
        public int battles;
        public int victory;
        public int live;
        /// <summary>
        /// target starts as the string "0" rather than null.
        /// </summary>
        public string target = "0";
    }

    public class GOClanWarResult
    {
        public string winner;
        public int rating_steal;
        public int stash_steal;
    }

    public class GOInnerClanInfo
    {
        public string created_at;
        public string region;
        public string name;
        public ClanType type;
        public int min_rating;
        public int? min_power;
        public string avatar;
        public int score;
        public int size;
        public int stash;
        public string league;
        public long power;
    }

    public class GOClans
    {
        public GOLadder ladders;
        public Dictionary<string, GOClanInfo> clan_users_info = new Dictionary<string, GOClanInfo>();
    }

    /// <summary>
    /// Extends the inner clan fields with id, a war flag, members and activity statistics.
    /// GOClanMeta reads its ladder properties from this type.
    /// </summary>
    public class GOClanInfo : GOInnerClanInfo
    {
        public string id;
        public bool on_war;
        public Dictionary<string, GOClanMemberInfo> members;
        public ClanActivities activities;
    }

    /// <summary>
    /// Activity statistics split into quest, boss and war slices. Each slice holds a float value
    /// and its own counters. Every nested object is created eagerly, so a fresh instance can be
    /// read without null checks.
    /// </summary>
    public class ClanActivities
    {
        public Pie pie = new Pie();
        public class Pie
        {
            public Quest quest = new Quest();
            public Boss boss = new Boss();
            public War war = new War();
        }
            
        public class Quest
        {
            public Info info = new Info();
            public float value;
            public class Info
            {
                public int complete;
                public int failed;
            }
        }
        public class Boss
        {
            public Info info = new Info();
            public float value;
            public class Info
            {
                public int started;
                public int complete;
            }
        }
        public class War
        {
            public Info info = new Info();
            public float value;
            public class Info
            {
                public int attacks;
                public int attacks_win;
                public int defends;
                public int defends_win;
            }
        }
    }

    public class GOClanMemberInfo
    {
        public ClanMemberRank rank;
    }

    public class GOClanRequestInfo
    {
        
        public string id;
        public RequestType type;
        public RequestData data;
        public int user_id;
        public long created_at;
        public string completed_at;
        public RequestStatus status;

        /// <summary>
        /// Formats the numeric user_id as a string on each read, e.g. 42 gives "42". This lets
        /// string-keyed lookups use it.
        /// </summary>
        public string userId {
            get {
                return user_id.ToString();
            }
        }

    }

    public class RequestData
    {
        public int count;
        public string hero;
        public int goal;
        public Dictionary<string, int> info;
        public bool isShow;
    }

    public class GODonatorsInfo
    {
        public GOUserInfoWrapper user;
        public UnityEngine.Sprite heroAvatar;
        public int heroCount;
    }

    public class GOClanMember
    {
        public GOUserInfoWrapper user;
        public GOClanMemberInfo memberInfo;
    }

    public class GOClanRequest
    {
        public bool isLock;
        public GOUserInfoWrapper user;
        public GOClanRequestInfo requestInfo;
    }

    public class GOClanCandidates
    {
        public GOUserInfoWrapper user;
    }

    /// <summary>
    /// View model for one clan log line. ClanLogData holds the numeric user_id and rival_clan,
    /// while this type holds a GOClanMember and a GOClanInfo instead, plus victory as a bool and a
    /// UI filter value.
    /// </summary>
    public class GOClanLog
    {
        public ClanLogType type;
        public GOClanMember memberInfo;
        public string eventName;
        public int clanRating;
        public int range;
        public int rating_change;
        public string created_at;
        public int stash;
        public int stash_change;
        public GOClanInfo enemyClan;
        public bool isVictory;
        public int place;
        public GameGUI.Windows.Clan.ClanLogFilter logFilter;
    }

    public class GOClanStore
    {
        public string started_at;
        public string ended_at;
        public List<ClanStoreProduct> products;
    }

    public class ClanStoreProduct
    {
        public Game.Auxiliary.RecompenseHelper price;
        public Game.Auxiliary.RecompenseHelper item;
    }

    public class ClanEventUserData
    {
        public int diff;
        public int count;
    }

    public class ClanEventReward
    {
        public Game.Auxiliary.RecompenseHelper shared;
    }

    public class RequestStorage
    {
        public RequestLimit limit;
    }

    /// <summary>
    /// Both members have initializers, so a new limit has a non-null overall limit and an empty
    /// per-key count map.
    /// </summary>
    public class RequestLimit
    {
        public AllRequestLimit all = new AllRequestLimit();
        public Dictionary<string, int> requests = new Dictionary<string, int>();
    }

    public class AllRequestLimit
    {
        public string expired_at;
        public int value;
    }

    /// <summary>
    /// One clan event. ident and id are separate strings. Per-user progress lives in data keyed by
    /// string.
    /// </summary>
    public class GOClanEvent
    {
        public string id;
        public string ident;
        public int value;
        public ClanEventReward rewards;
        public ClanEventStatus status;
        public string started_at;
        public string ended_at;
        public Dictionary<string, ClanEventUserData> data;
    }

    public class ClanLog
    {
        public ClanLogType type;
        public ClanLogData data;
        public string created_at;
    }

    /// <summary>
    /// Log payload. The fields filled depend on the log type, and unused ones stay at zero, e.g.
    /// victory and rival_clan are ints.
    /// </summary>
    public class ClanLogData
    {
        public int rating_change;
        public int rating;
        public int range;
        public string event_ident;
        public int user_id;
        public ClanMemberRank rank;
        public int stash_change;
        public int stash;
        public int rival_clan;
        public int victory;
        public int place;
    }

    /// <summary>
    /// Clan stash amount, its salary settings as string-keyed floats, and a salary reward.
    /// </summary>
    public class Stash
    {
        public int value;
        public StashSettings settings;
        public Game.Auxiliary.RecompenseHelper salary;
    }

    public class StashSettings
    {
        public Dictionary<string, float> salary;
    }
}
