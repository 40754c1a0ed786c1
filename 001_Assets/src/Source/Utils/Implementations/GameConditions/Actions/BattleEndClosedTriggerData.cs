/*
 * Declares server-agnostic, field-less client-side action data keyed "battle_end_closed".
 */
using GameGUI;

namespace Game.Quest
{
	[ActionDataAttribute("battle_end_closed", "UI/Trigger/Close Battle End Dialog Trigger", "")]
	public class BattleEndClosedTriggerData: BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
