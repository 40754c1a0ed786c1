/*
 * Server message that sends the faction_event_check command by handing that name to the SMBase
 * constructor.
 */
using Data.GameObjects;

namespace Data.Server.FactionEvent
{
    public class SMGetChanged : SMBase
    {
		public const string CommandName = "faction_event_check";

		public SMGetChanged() : base(CommandName)
        {
        }
    } 
}
