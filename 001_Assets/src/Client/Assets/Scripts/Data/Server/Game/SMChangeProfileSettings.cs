/*
 * Builds the "user_change_profile" request, turning five profile options into one args dictionary.
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
	public class SMChangeProfileSettings : SMBase
	{
		public const string CommandName = "user_change_profile";
		
		public readonly Dictionary<string,object> args;
		
		/// <summary>
		/// ToString on this enum gives the names "lock" and "unlock", not 0 or 1; the @ only lets
		/// the keyword serve as a name.
		/// </summary>
		public enum Value:int { @lock=0, unlock=1 }
		
		public SMChangeProfileSettings(bool profileVisible, bool searchLocked, bool showClanTag, bool showVIP, string locale) : base(CommandName) {
			// The two lock keys run in opposite senses: profileVisible true sends "locked" =
			// "unlock", while searchLocked true sends "search_locked" = "lock"; the clan tag and
			// VIP flags go as bools, not text.
			args = new Dictionary<string, object> {
                {"locked", (((profileVisible ? Value.unlock : Value.@lock)).ToString())},
                {"search_locked", ((searchLocked ? Value.@lock : Value.unlock)).ToString()},
                {"show_clan_tag", showClanTag},
				{"show_vip", showVIP},
				{"locale", locale},
            };
		}		
	}
}
