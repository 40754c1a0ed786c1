/*
 * Builds a "check" request, the same command as SMCheck, whose args carry a type and a list of
 * ids.
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMCheckWithIDs : SMBase
    {
        public const string CommandName = "check";

        public Dictionary<string, object> args = new Dictionary<string, object>();

        public SMCheckWithIDs(string type, List<string> ids)
            : base(CommandName)
        {
            // The dictionary holds the caller's list itself, not a copy.
            args = new Dictionary<string, object>
            {
                {"type", type},
                {"ids", ids}
            };
        }
    }
}
