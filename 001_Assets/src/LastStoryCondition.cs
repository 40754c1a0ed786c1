/*
 * Quest condition that passes when the configured mission name appears in the active episodes of
 * any active mission.
 */
namespace Game.Quest
{
	[ActionData("last_story_condition", "Conditions/Last Story")]
	public class LastStoryConditionData : BaseConditionData
	{
		[ActionField("Mission Name:")]
		public string missionName;
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("last_story_condition")]
	public class LastStoryCondition : BaseCondition
	{
		private readonly IGameModel _gameModel;

		public LastStoryCondition(ILog log, IGameModel gameModel) : base(log)
		{
			_gameModel = gameModel;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			// The first match ends the action with true and returns. With no active missions or no
			// match, the action ends with false.
			foreach (var episodes in _gameModel.activeMissions)
			{
				for (int i = 0; i < episodes.Value.active_episodes.Count; i++)
				{
					if (episodes.Value.active_episodes[i] == (actionData as LastStoryConditionData).missionName)
					{
						actionEnd(true);
						return;
					}
				}
			}

			actionEnd(false);
		}
	}
}
