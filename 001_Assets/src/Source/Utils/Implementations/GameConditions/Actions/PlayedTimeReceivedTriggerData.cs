/*
 * Client-side data holding playedTime, which the trigger compares with the span between the
 * registration and current dates.
 */
namespace Game.Quest
{
	[ActionDataAttribute("played_time_received_trigger", "Other/Trigger/Played Time Received Trigger", "")]
	public class PlayedTimeReceivedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Played Time:", 0, 75)]
		public int playedTime;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
