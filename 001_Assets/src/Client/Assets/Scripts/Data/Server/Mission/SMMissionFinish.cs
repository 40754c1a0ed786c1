/*
 * Builds the "mission_finish" request for one mission string.
 */
namespace Data.Server.Mission
{
    public class SMMissionFinish : SMBase
    {
        public const string CommandName = "mission_finish";
        public string mission;

        public SMMissionFinish(string mission)
            : base(CommandName)
        {
            this.mission = mission;
        }
    }
}
