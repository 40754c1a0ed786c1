/*
 * Quest condition that succeeds when the named quest is among the player's current quests.
 */
namespace Game.Quest
{
	[ActionData("active_quest_condition", "Conditions/Active Quest", "Проверяет на активность указанный квест")]
	public class ActiveQuestConditionData : BaseConditionData
	{
		[ActionField("Quest Name:")]
		public string questName;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}


	[Action("active_quest_condition")]
	public class ActiveQuestCondition : BaseCondition
	{
		private readonly IPlayerState _playerState;

		public ActiveQuestCondition(ILog log, IPlayerState playerState) : base(log)
		{
			_playerState = playerState;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// The check is a key lookup in state.quests.current, so questName must match the
			// stored key exactly.
			actionEnd(_playerState.state.quests.current.ContainsKey((actionData as ActiveQuestConditionData).questName));
		}
	}
}
