/*
 * Client-side data holding the mission id string for the "mission_started_trigger" action.
 */
namespace Game.Quest
{
	[ActionDataAttribute("mission_started_trigger", "Other/Mission Started Trigger", "")]
	public class MissionStartedTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Mission Id:", 0, 75)]
		public string missionId;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
