/*
 * Server message that sends the faction_event_claim command, used by
 * FactionEventModel.claimFreeReward.
 */
namespace Data.Server.FactionEvent
{
    public class SMClaimFreeReward : SMBase
    {
        public const string CommandName = "faction_event_claim";

        public SMClaimFreeReward() : base(CommandName)
        {
        }
    }
}
