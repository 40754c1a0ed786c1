/*
 * Client-side data for the UI interaction trigger: the target path string and whether the button's
 * runtime listeners are removed first.
 */
namespace Game.Quest
{
	[ActionDataAttribute("interact_with_ui_trigger", "UI/Trigger/Interact With UI Trigger", "")]
	public class InteractWithUITriggerData: BaseActionData
	{
		[ActionFieldAttribute("Target path:", 0, 75)]
		public string target;
		[ActionFieldAttribute("Cancel button actions:", 1, 75)]
		public bool isRemoveListeners;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
