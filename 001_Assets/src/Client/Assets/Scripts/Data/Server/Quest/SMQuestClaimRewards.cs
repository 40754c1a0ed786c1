/*
 * Builds the "quest_claim_rewards" request; questId is sent in the field id.
 */
namespace Data.Server.Quest
{
    public class SMQuestClaimRewards : SMBase
    {
        public const string CommandName = "quest_claim_rewards";

        public string id;

        public SMQuestClaimRewards(string questId)
            : base(CommandName)
        {
            id = questId;
        }
    }
}
