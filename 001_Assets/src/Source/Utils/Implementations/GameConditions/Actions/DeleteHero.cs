/*
 * Server-side action data keyed "hero_delete" that identifies the hero to act on by id.
 */
using UnityEngine;
using System.Linq;

namespace Game.Quest
{
	[ActionDataAttribute("hero_delete", "Server/Delete Hero", "Remove Hero XXX from player deck")]
	public class DeleteHeroActionData : BaseActionData
	{
		[ActionFieldAttribute("Id:", 0, 50)]
		public string id;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
