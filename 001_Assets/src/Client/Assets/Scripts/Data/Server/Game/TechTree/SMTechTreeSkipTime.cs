/*
 * Builds the "tech_tree_skip_time" request, which has no arguments.
 */
namespace Data.Server.Game.TechTree
{
    public class SMTechTreeSkipTime : SMBase
    {
        public const string CommandName = "tech_tree_skip_time";

        public SMTechTreeSkipTime() : base(CommandName)
        {
        }
    }
}
