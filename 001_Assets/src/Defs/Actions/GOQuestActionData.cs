/*
 * Action records built by QuestLibrary: an id, the factory name and the parsed data.
 */
namespace Game.Quest
{
	public class GOQuestActionData
	{
		public string actionId;
		public string actionDataName;
		public BaseActionData actionData;
	}

	public class GOQuestConditionData : GOQuestActionData
	{
		public int trueCondition;
		public int falseCondition;
	}
}
