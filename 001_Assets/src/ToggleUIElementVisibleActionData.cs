/*
 * Quest action data, run on the client, that names a UI element by path and sets its target
 * visibility and a duration.
 */
namespace Game.Quest
{
	[ActionData("ui_elem_visible", "UI/Toggle Element Visible")]
	public class ToggleUIElementVisibleActionData : BaseActionData
	{
		[ActionField("Target element path:")]
		public string target;
		[ActionField("To visible:", 1)]
		public bool toVisible;
		[ActionField("Duration:", 2)]
		public float duration;

		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
