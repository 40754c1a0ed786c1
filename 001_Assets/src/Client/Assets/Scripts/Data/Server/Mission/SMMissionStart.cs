/*
 * Builds the "mission_start" request; the constructor's second argument, id, is stored in episode.
 */
namespace Data.Server.Mission
{
    public class SMMissionStart : SMBase
    {
        public const string CommandName = "mission_start";
        public string mission;
        public string episode;

        public SMMissionStart() : base(CommandName) {
        }

        public SMMissionStart(string mission, string id) : base(CommandName)
        {
            this.mission = mission;
            this.episode = id;
        }
    }
}
