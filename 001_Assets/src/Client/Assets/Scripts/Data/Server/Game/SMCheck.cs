/*
 * Builds a "check" request whose args dictionary holds only the check type.
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMCheck : SMBase
    {
        public const string CommandName = "check";

        public Dictionary<string, object> args = new Dictionary<string, object>();

        public SMCheck(string type)
            : base(CommandName)
        {
            // This dictionary replaces the empty one made by the field initializer.
            args = new Dictionary<string, object>
            {
                {"type", type}
            };
        }
    }
}
