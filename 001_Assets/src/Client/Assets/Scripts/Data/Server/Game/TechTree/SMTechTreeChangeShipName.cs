/*
 * Builds the "tech_tree_change_name" request; the ship name goes into args under "new_name",
 * unlike the "new_ident" key of the buy request.
 */
using System.Collections.Generic;

namespace Data.Server.Game.TechTree
{
    public class SMTechTreeChangeShipName : SMBase
    {
        public const string CommandName = "tech_tree_change_name";

        public Dictionary<string, object> args = new Dictionary<string, object>();

        public SMTechTreeChangeShipName(string shipName) : base(CommandName)
        {
            args = new Dictionary<string, object>
            {
                {"new_name", shipName}
            };
        }
    }
}
