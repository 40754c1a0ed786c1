/*
 * Clan management commands: creation and its preparation, settings and name changes, joining, info
 * loading, membership changes and destruction. Create and edit share one ClanCreateParams object,
 * whose constructor parses the numeric limits from strings. The rest either carry nothing or build
 * a readonly args dictionary with one key. The two info loaders put the caller's id list into args
 * without copying it.
 */
using System.Collections.Generic;

namespace Data.Server.Clan
{
    public class ClanCreateParams
    {
        public string name = null;
        public string type = null;
        public string avatar = null;
        public string region = null;
        public int min_rating = 0;
        public int min_power = 0;

        /// <summary>
        /// type becomes the ClanType member name through ToString. A null or empty minRating or
        /// minPower gives 0; otherwise int.Parse runs, so "1500" gives 1500, "abc" throws
        /// FormatException and a number beyond int range throws OverflowException.
        /// </summary>
        public ClanCreateParams(string name, ClanType type, string avatar, string region, string minRating, string minPower)
        {
            this.name = name;
            this.type = type.ToString();
            this.avatar = avatar;
            this.region = region;
            this.min_rating = string.IsNullOrEmpty(minRating) ? 0 : int.Parse(minRating);
            this.min_power = string.IsNullOrEmpty(minPower) ? 0 : int.Parse(minPower);
        }
    }

    public class SMClanCreate : SMBase
    {
        public const string CommandName = "clan_create";

        public ClanCreateParams args = null;

        public SMClanCreate(ClanCreateParams args) : base(CommandName)
        {
            this.args = args;
        }
    }

    public class SMClanCreatePrepare : SMBase
    {
        public const string CommandName = "clan_create_prepare";

        public SMClanCreatePrepare() : base(CommandName)
        {
        }
    }

    public class SMClanNameChange : SMBase
    {
        public const string CommandName = "clan_change_clan_name";

        /// <summary>
        /// readonly fixes only the field; the dictionary's entries can still be changed after
        /// construction, as in the other commands here.
        /// </summary>
        public readonly Dictionary<string, object> args;

        public SMClanNameChange(string name) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("new_name", name);
        }
    }

    /// <summary>
    /// Sends the same ClanCreateParams shape as SMClanCreate under a different command name.
    /// </summary>
    public class SMClanEdit : SMBase
    {
        public const string CommandName = "clan_edit_settings";

        public ClanCreateParams args = null;

        public SMClanEdit(ClanCreateParams args) : base(CommandName)
        {
            this.args = args;
        }
    }

    public class SMClanJoin : SMBase
    {
        public const string CommandName = "clan_join";

        public readonly Dictionary<string, object> args;

        public SMClanJoin(string clan_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("clan_id", clan_id);
        }
    }

    public class SMLoadUserInfo : SMBase
    {
        public const string CommandName = "load_user_info";

        public readonly Dictionary<string, object> args;

        /// <summary>
        /// Stores the caller's list itself under "ids", not a copy, so changes made to that list
        /// after construction show up in args.
        /// </summary>
        public SMLoadUserInfo(List<string> user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("ids", user_id);
        }
    }

    /// <summary>
    /// Derives from SMUserInfo rather than SMBase. Its id list goes under "clan_ids" and, as in
    /// SMLoadUserInfo, is the caller's own list.
    /// </summary>
    public class SMLoadClanInfo : SMUserInfo
    {
        public const string CommandName = "get_clan_data";

        public readonly Dictionary<string, object> args;

        public SMLoadClanInfo(List<string> user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("clan_ids", user_id);
        }
    }


    /// <summary>
    /// Kick, change-leader, reduce and promote each put one user id under the same "target_id" key
    /// and differ only in command name.
    /// </summary>
    public class SMClanKick : SMBase
    {
        public const string CommandName = "clan_kick";

        public readonly Dictionary<string, object> args;

        public SMClanKick(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("target_id", user_id);
        }
    }

    public class SMClanLeave : SMBase
    {
        public const string CommandName = "clan_leave";

        public SMClanLeave() : base(CommandName)
        {
        }
    }

    public class SMClanChangeLead : SMBase
    {
        public const string CommandName = "clan_change_leader";

        public readonly Dictionary<string, object> args;

        public SMClanChangeLead(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("target_id", user_id);
        }
    }

    public class SMClanReduce : SMBase
    {
        public const string CommandName = "clan_reduce";

        public readonly Dictionary<string, object> args;

        public SMClanReduce(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("target_id", user_id);
        }
    }

    public class SMClanPromote : SMBase
    {
        public const string CommandName = "clan_promote";

        public readonly Dictionary<string, object> args;

        public SMClanPromote(string user_id) : base(CommandName)
        {
            args = new Dictionary<string, object>();
            args.Add("target_id", user_id);
        }
    }

    public class SMClanDestroy : SMBase
    {
        public const string CommandName = "clan_destroy";

        public SMClanDestroy() : base(CommandName)
        {
        }
    }

    public class SMGetClanBoard : SMBase
    {
        public const string CommandName = "clan_get_board";
        
        public SMGetClanBoard() : base(CommandName)
        {
            
        }
    }
}
