/*
 * Client-side data holding the UI id string for the open-UI trigger.
 */
namespace Game.Quest
{
	[ActionDataAttribute("open_otherui_trigger", "UI/Trigger/Open UI Trigger", "")]
	public class OtherUIOpenedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("UI Id:", 0, 75)]
		public string uiId;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
