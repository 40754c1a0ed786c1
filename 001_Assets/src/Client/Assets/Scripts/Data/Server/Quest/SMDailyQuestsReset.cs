/*
 * Builds the "quest_daily_restart" request with no arguments.
 */
namespace Data.Server.Quest
{
	public class SMDailyQuestsReset : SMBase
	{
		public const string CommandName = "quest_daily_restart";
		
		public SMDailyQuestsReset() : base(CommandName) {}
	}
}
