/*
 * Builds the "push_notification_edit_settings" request from two flags.
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMPushNotificationEditSettings : SMBase
    {
		public const string CommandName = "push_notification_edit_settings";
		
        public Dictionary<string, object> args = new Dictionary<string, object>();

		public SMPushNotificationEditSettings(bool nightBlock, bool disable)
			: base(CommandName) {
            // Each bool is sent as an int: nightBlock true and disable false give night_block 1
            // and disable 0.
            args = new Dictionary<string, object> {
                {"night_block", nightBlock ? 1 : 0},
                {"disable", disable ? 1 : 0}
            };
		}
	}
}
