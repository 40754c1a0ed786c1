/*
 * Declares server-side quest action data keyed "hero_exp" that carries a hero id and an integer
 * experience amount.
 */
using UnityEngine;

namespace Game.Quest
{
	[ActionDataAttribute("hero_exp", "Server/Add Hero Exp", "Add N exp to hero XXX")]
	public class AddHeroExpActionData : BaseActionData
	{
		[ActionFieldAttribute("Id:", 0, 50)]
		public string id;
		[ActionFieldAttribute("Expirience Count:", 1, 75)]
		public int exp;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
