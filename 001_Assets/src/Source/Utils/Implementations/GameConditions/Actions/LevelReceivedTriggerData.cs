/*
 * Client-side data keyed "level_received_trigger" holding the integer level for that trigger.
 */
namespace Game.Quest
{
	[ActionDataAttribute("level_received_trigger", "Other/Trigger/Level Received Trigger", "")]
	public class LevelReceivedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Level:", 0, 75)]
		public int level;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
