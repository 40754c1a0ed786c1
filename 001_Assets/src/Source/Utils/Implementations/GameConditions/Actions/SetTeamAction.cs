/*
 * Server-side action data carrying the player's team as a list of strings, initialised empty
 * rather than null.
 */
using System.Collections.Generic;
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("set_team", "Server/Set Team", "Set player team")]
	public class SetTeamActionData : BaseActionData
	{
		[ActionFieldAttribute("Team:", 0, 75)]
		public List<string> team = new List<string>();
		
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
