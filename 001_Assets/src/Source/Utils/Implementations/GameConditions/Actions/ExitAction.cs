/*
 * Server-side action data with no fields and no ActionDataAttribute.
 */
namespace Game.Quest
{
	public class ExitAction : BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
