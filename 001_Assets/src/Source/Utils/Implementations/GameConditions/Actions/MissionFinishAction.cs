/*
 * Server-side action data keyed "mission_finish" that carries only the mission id string.
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("mission_finish", "Server/Mission Finish", "Like mission_finish")]
	public class MissionFinishAction : BaseActionData
	{
		[ActionFieldAttribute("Mission Id:", 0, 75)]
		public string mission_id;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
