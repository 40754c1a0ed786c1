namespace Data.Server.UserInfo {
    using System.Collections.Generic;
    using UnityEngine;

    public class SMGetUserOnline : SMUserInfo {
		public const string CommandName = "get_user_online";
        public readonly Dictionary<string, object> args;

        /// <summary>
        /// The ids list is kept by reference under "ids"; the request goes to the UserInfo server.
        /// </summary>
        public SMGetUserOnline(List<string> user_id) : base(CommandName) {
            args = new Dictionary<string, object>();
			args.Add("ids",user_id);
        }
    }
} // Data.Server.UserInfo
