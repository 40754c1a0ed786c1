/*
 * Field-less server-side action data lacking an ActionDataAttribute.
 */
namespace Game.Quest
{
	public class FailAction : BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
