/*
 * Builds the "mission_cancel" request for one mission string.
 */
namespace Data.Server.Mission
{
    public class SMMissionCancel : SMBase
    {
        public const string CommandName = "mission_cancel";
        public string mission;

        public SMMissionCancel(string mission)
            : base(CommandName)
        {
            this.mission = mission;
        }
    }
}
