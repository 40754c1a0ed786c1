/*
 * Builds the "vip_status_set" request; the nested enum turns the rent-or-buy choice into the text
 * "rent" or "buy".
 */
using System;

namespace Data.Server.Game
{
    public class SMVIPStatusSet : SMBase
    {
		public const string CommandName = "vip_status_set";
		
		public string value;
		public string type; // rent or buy
		
		/// <summary>
		/// Here Type means the nested enum, not System.Type, because members of the class are found
		/// before names brought in by using directives.
		/// </summary>
		public SMVIPStatusSet(string value, Type type) : base(CommandName) {
			this.value = value;
			this.type = type.ToString();
		}
		
		public enum Type
        {
            rent,
            buy
        }
    }
}
