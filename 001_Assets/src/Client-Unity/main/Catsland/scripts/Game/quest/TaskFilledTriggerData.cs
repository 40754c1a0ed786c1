/*
 * Declares data for the client quest trigger keyed "task_filled_trigger"; it adds no fields of its
 * own.
 */
namespace Game.Quest
{
    [ActionDataAttribute("task_filled_trigger", "UI/Trigger/Task Filled Trigger", "")]
    public class TaskFilledTriggerData : BaseActionData
    {
        public override QuestActionType actionType
        {
            get { return QuestActionType.client; }
        }
    }
}
