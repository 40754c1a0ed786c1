/*
 * Field-less client-side data for the "check_click_trigger" action.
 */
namespace Game.Quest
{
	[ActionDataAttribute("check_click_trigger", "UI/Check Click Trigger", "")]
	public class CheckClickTriggerData: BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
