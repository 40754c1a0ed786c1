namespace Data.Server.UserInfo {
    using UnityEngine;

    public class SMUserLadder : SMUserInfo {
		public const string CommandName = "user_ladder";
		
		/// <summary>
		/// Argument-free; it is routed to the UserInfo server through SMUserInfo.
		/// </summary>
		public SMUserLadder() : base(CommandName) { }
    }
} // Data.Server.UserInfo
