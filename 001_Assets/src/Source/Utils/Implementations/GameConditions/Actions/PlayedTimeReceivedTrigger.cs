
/*
 * Action that ends at Execute when nowDate minus regDate reaches playedTime, for example 4600 −
 * 1000 = 3600 meets playedTime 3600; this code makes no later check.
 */
namespace Game.Quest
{
	[ActionAttribute("played_time_received_trigger")]
	public class PlayedTimeReceivedTrigger : BaseAction<PlayedTimeReceivedTriggerData>
	{
		private IGameController _gameController;
		
		public PlayedTimeReceivedTrigger(ILog log, IGameController gameController) : base(log)
		{
			_gameController = gameController;
		}

		public override void Execute (object actionData)
		{
			base.Execute (actionData);
			if (_gameController.nowDate - _gameController.regDate >= data.playedTime)
				actionEnd();
		}
	}
}
