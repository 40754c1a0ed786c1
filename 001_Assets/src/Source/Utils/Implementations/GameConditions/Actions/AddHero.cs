/*
 * Declares server-side quest action data keyed "hero_add" that carries a hero id, name and level
 * as attributed fields; actionType reports QuestActionType.server.
 */
using Data.GameObjects;
using UnityEngine;

namespace Game.Quest
{
	[ActionDataAttribute("hero_add", "Server/Add Hero", "Add hero. Choose Name, lvl, grade and id")]
	public class AddHeroActionData : BaseActionData
	{
		[ActionFieldAttribute("Id:", 0, 50)]
		public string id;
		[ActionFieldAttribute("Hero Name:", 1, 75)]
		public string heroName;
		[ActionFieldAttribute("Hero Level:", 2, 75)]
		public int heroLvl;

		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
