namespace Data.Server.UserInfo {
    using System.Collections.Generic;
    using UnityEngine;

    public class SMLoadUserInfo : SMUserInfo {
		public const string CommandName = "get_user_info";
        public readonly Dictionary<string, object> args;

        /// <summary>
        /// "activity_ident" is always added, so a null value is present in args rather than absent.
        /// </summary>
        public SMLoadUserInfo(List<string> user_id, string activity_ident = null)
            : base(CommandName) {
            args = new Dictionary<string, object>();
            args.Add("ids",user_id);
			args.Add("activity_ident", activity_ident);
        }
    }
} // Data.Server.UserInfo
