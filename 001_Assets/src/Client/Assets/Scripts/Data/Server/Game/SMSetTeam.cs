/*
 * Builds the "set_team" request from a list of team member strings; the parameterless constructor
 * leaves team null.
 */
using System.Collections.Generic;

namespace Data.Server.Game
{
    public class SMSetTeam : SMBase
    {
        public const string CommandName = "set_team";

        public List<string> team;

        public SMSetTeam() : base(CommandName)
        {
        }

        public SMSetTeam(List<string> team)
            : base(CommandName)
        {
            this.team = team;
        }
    }
}
