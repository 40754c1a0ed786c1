/*
 * Server message that sends the faction_event_buy_for_prem command by handing that name to the
 * SMBase constructor.
 */
using Data.GameObjects;

namespace Data.Server.FactionEvent
{
    public class SMBuyReward : SMBase
    {
        public const string CommandName = "faction_event_buy_for_prem";

        public SMBuyReward() : base(CommandName)
        {
        }
    }
}
