/*
 * Server-side data keyed "cmd" that selects a single quest command from quest_finish, quest_fail
 * or quest_cancel.
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("cmd", "Server/Quest Command", "")]
	public class QuestFinishAction : BaseActionData
	{
		[ActionFieldAttribute("Command Name:", 0, 75)]
		public QuestCmdType cmdType;
		
		public override QuestActionType actionType { get { return QuestActionType.server; } }

		public enum QuestCmdType
		{
			quest_finish,
			quest_fail,
			quest_cancel
		}
	}
}
