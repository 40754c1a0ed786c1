/*
 * Client-side data holding the UI id string for the close-UI trigger.
 */
namespace Game.Quest
{
	[ActionDataAttribute("close_otherui_trigger", "UI/Trigger/Close UI Trigger", "")]
	public class OtherUIClosedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("UI Id:", 0, 75)]
		public string uiId;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
