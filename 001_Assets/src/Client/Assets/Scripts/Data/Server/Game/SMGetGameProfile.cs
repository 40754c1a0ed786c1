/*
 * Builds a "get_game_profile" request for several users; deriving from SMUserInfo gives it the
 * UserInfo server type.
 */
namespace Data.Server.Game {
    using System.Collections.Generic;
    using UnityEngine;

    public class SMGetGameProfile : SMUserInfo {
		public const string CommandName = "get_game_profile";
		
        public readonly Dictionary<string, object> args;

		public SMGetGameProfile(List<string> user_id) : base(CommandName) {
            args = new Dictionary<string, object>();
			// The ids entry holds the caller's list, not a copy.
			args.Add("ids",user_id);
        }
    }
} // Data.Server.Game
