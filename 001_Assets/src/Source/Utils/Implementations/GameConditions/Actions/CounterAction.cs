/*
 * Server-side counter command data: the counter name is a string chosen from
 * CountersHelper.CounterType, and value, 1 by default, is tied to the inc command by
 * ActionFieldDependency.
 */
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("counter", "Server/Counter", "")]
	public class CounterActionData: BaseActionData
	{
		[ActionFieldAttribute("Command:", 0, 75)]
		public Command command;
		[ActionFieldEnumAttribute(typeof(CountersHelper.CounterType)), 
			ActionFieldAttribute("Name:", 1, 75)]
		public string name;
		[ActionFieldDependency("command", Command.inc), 
			ActionFieldAttribute("Diff:", 2, 75)]
		public int value = 1;

		public override QuestActionType actionType { get { return QuestActionType.server; } }

		public enum Command
		{
			inc,
			remove
		}
	}
}
