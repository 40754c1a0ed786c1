/*
 * Builds a "check" request fixed to type "tech_tree"; it shares its class name with
 * Data.Server.Game.SMCheck, so the namespace decides which one is meant.
 */
using System.Collections.Generic;

namespace Data.Server.Game.TechTree
{
    public class SMCheck : SMBase
    {
        public const string CommandName = "check";

        public Dictionary<string, object> args = new Dictionary<string, object>();

        public SMCheck() : base(CommandName)
        {
            args = new Dictionary<string, object>
            {
                {"type", "tech_tree"}
            };
        }
    }
}
