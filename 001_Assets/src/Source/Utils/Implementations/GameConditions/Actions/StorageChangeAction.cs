/*
 * Server-side storage command data: set or remove on a StorageKeys key, with the string value tied
 * to the set command by ActionFieldDependency.
 */
using UnityEngine;
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("storage", "Server/Storage Change", "")]
	public class StorageChangeActionData: BaseActionData
	{
		[ActionFieldAttribute("Command:", 0, 75)]
		public Command command;
		[ActionFieldAttribute("Key:", 1, 75)]
		public StorageKeys key;
		[ActionFieldDependency("command", Command.set),
			ActionFieldAttribute("Value:", 2, 75)]
		public string value;

		public override QuestActionType actionType { get { return QuestActionType.server; } }

		public enum Command
		{
			set,
			remove
		}
	}
}
