/*
 * Builds the "mercenary_claim_reward" request, which has no arguments.
 */
namespace Data.Server.Mercenary
{
    public class SMMercenaryClaimReward : SMBase
    {
        public const string CommandName = "mercenary_claim_reward";

        public SMMercenaryClaimReward() : base(CommandName)
        {}
    }
}
