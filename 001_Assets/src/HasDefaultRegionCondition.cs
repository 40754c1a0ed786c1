/*
 * Quest condition that passes when the game model's remote value under "currentMission" is a
 * non-empty string; null or empty fails.
 */
namespace Game.Quest
{
	[ActionData("has_default_region_condition", "Conditions/Has Default Region Condition")]
	public class HasDefaultRegionConditionData : BaseConditionData
	{
		public override QuestActionType actionType { get { return QuestActionType.client; } }
	}

	[Action("has_default_region_condition")]
	public class HasDefaultRegionCondition : BaseCondition
	{
		private IGameModel _gameModel;

		public HasDefaultRegionCondition(ILog log, IGameModel gameModel) : base(log)
		{
			_gameModel = gameModel;
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			var mission = _gameModel.remoteLoad("currentMission");

			actionEnd(!string.IsNullOrEmpty(mission));
		}
	}
}
