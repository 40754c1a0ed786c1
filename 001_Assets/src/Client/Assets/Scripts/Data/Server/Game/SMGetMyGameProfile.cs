/*
 * Asks "get_game_profile" for one numeric user id; unlike SMGetGameProfile it derives from SMBase
 * and does not override serverType.
 */
namespace Data.Server.Game {
    using UnityEngine;

    public class SMGetMyGameProfile : SMBase {
		public const string CommandName = "get_game_profile";
		
        public long user_id;
		
		public SMGetMyGameProfile(long user_id)
			: base("get_game_profile") {
			this.user_id = user_id;
        }
    }
} // Data.Server.Game
