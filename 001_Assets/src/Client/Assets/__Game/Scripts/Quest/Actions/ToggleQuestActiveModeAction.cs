/*
 * Data and action for the quest_active_mode step. Execute runs the base handling and ends at once,
 * and the boolean value is not read anywhere in this code.
 */
namespace Game.Quest
{
    [ActionData("quest_active_mode", "Other/Toggle Quest Active Mode")]
    public class ToggleQuestActiveModeActionData : BaseActionData
    {
        [ActionField("Value:", 0, 75)]
        public bool value;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("quest_active_mode")]
    public class ToggleQuestActiveModeAction : BaseAction
    {
        public ToggleQuestActiveModeAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            actionEnd();
        }
    }
}
