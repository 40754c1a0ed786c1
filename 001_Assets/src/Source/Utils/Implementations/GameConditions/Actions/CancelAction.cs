/*
 * Field-less server-side action data declared without an ActionDataAttribute.
 */
namespace Game.Quest
{
	public class CancelAction : BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
