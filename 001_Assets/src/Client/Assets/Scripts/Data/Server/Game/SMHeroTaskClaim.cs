/*
 * Builds the "hero_task_claim_rewards" request for one task id.
 */
namespace Data.Server.Game
{
    public class SMHeroTaskClaim : SMBase
    {
        public const string CommandName = "hero_task_claim_rewards";

        public string task_id;

        public SMHeroTaskClaim(string task_id)
            : base(CommandName)
        {
            this.task_id = task_id;
        }
    }
}
