/*
 * Client-side data for the counter trigger: a counter name chosen from CountersHelper.CounterType,
 * and counterValue, the integer the truncated counter must equal.
 */
using Data.GameObjects;

namespace Game.Quest
{
	[ActionDataAttribute("counter_trigger", "Other/Counter Trigger", "")]
	public class CounterTriggerData: BaseActionData
	{
		[ActionFieldAttribute("Counter name:", 0, 75), 
			ActionFieldEnumAttribute(typeof(CountersHelper.CounterType))]
		public string counterName;
		[ActionFieldAttribute("Counter value:", 1, 75)]
		public int counterValue;
		
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}
}
