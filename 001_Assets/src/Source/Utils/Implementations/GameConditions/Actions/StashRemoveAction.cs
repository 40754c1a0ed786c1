/*
 * Server-side action data keyed "stash_remove" that carries the stash id string.
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("stash_remove", "Server/Stash Remove", "")]
	public class StashRemoveAction : BaseActionData
	{
		[ActionFieldAttribute("Stash id:", 0, 75)]
		public string stash_id;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
