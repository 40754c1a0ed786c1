/*
 * Field-less server-side action data keyed "set_defenders".
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("set_defenders", "Server/Set Defenders", "")]
	public class SetDefendersActionData : BaseActionData
	{
		public override QuestActionType actionType { get { return QuestActionType.server; } }
	}
}
