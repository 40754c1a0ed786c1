/*
 * Server-side action data keyed "mission_start" that carries only the mission id string to act on.
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("mission_start", "Server/Mission Start", "If it possible activate mission or reactivate")]
	public class MissionStartAction : BaseActionData
	{
		[ActionFieldAttribute("Mission Id:", 0, 75)]
		public string mission_id;
		
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
