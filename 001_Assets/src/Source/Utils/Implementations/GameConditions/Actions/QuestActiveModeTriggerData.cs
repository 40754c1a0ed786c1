/*
 * Client-side data holding the boolean value for the quest-active-mode trigger.
 */
namespace Game.Quest
{
	[ActionDataAttribute("quest_active_mode_trigger", "Other/Quest Active Mode Trigger", "")]
	public class QuestActiveModeTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Value:", 0, 75)]
		public bool value;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
