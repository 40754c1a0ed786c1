/*
 * Builds the "hero_task_skip_time" request for one task id.
 */
namespace Data.Server.Game
{
    public class SMHeroTaskSkip : SMBase
    {
        public const string CommandName = "hero_task_skip_time";

        public string task_id;

        public SMHeroTaskSkip(string task_id)
            : base(CommandName)
        {
            this.task_id = task_id;
        }
    }
}
