/*
 * Data for the start_mission_clent quest step and an action whose Execute only calls actionEnd;
 * missionName is not read anywhere in this code.
 */
namespace Game.Quest
{
    [ActionData("start_mission_clent", "Start Mission On Client")]
    public class StartMissionOnClientActionData : BaseActionData
    {
        [ActionField("Mission name:", 0, 75)] public string missionName;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("start_mission_clent")]
    public class StartMissionOnClientAction : BaseAction
    {
        public StartMissionOnClientAction(ILog log) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            actionEnd();
        }
    }
}
