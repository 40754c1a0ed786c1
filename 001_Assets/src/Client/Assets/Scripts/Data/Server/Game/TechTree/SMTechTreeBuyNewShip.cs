/*
 * Builds the "tech_tree_buy_new_ship" request; the ship name goes into args under "new_ident".
 */
using System.Collections.Generic;

namespace Data.Server.Game.TechTree
{
    public class SMTechTreeBuyNewShip : SMBase
    {
        public const string CommandName = "tech_tree_buy_new_ship";

        public Dictionary<string, object> args = new Dictionary<string, object>();

        public SMTechTreeBuyNewShip(string shipName) : base(CommandName)
        {
            args = new Dictionary<string, object>
            {
                {"new_ident", shipName}
            };
        }
    }
}
