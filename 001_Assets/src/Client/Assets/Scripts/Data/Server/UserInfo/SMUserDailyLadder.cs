using UnityEngine;

namespace Data.Server.UserInfo
{
    public class SMUserDailyLadder : SMUserInfo
    {
        public const string CommandName = "user_daily_ladder";

        /// <summary>
        /// Argument-free; it is routed to the UserInfo server through SMUserInfo.
        /// </summary>
        public SMUserDailyLadder() : base(CommandName) { }
    } // SMUserDailyLadder
}
