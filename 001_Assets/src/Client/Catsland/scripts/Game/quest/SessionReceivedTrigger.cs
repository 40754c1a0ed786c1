/*
 * Quest trigger that ends as soon as it starts if the game controller's session number has reached
 * the configured session; otherwise Execute leaves it running.
 */
using System;
namespace Game.Quest
{
	[Action("session_received_trigger")]
	public class SessionReceivedTrigger : BaseAction<SessionReceivedTriggerData>
	{
		private IGameController _gameController;

		public SessionReceivedTrigger(ILog log, IGameController gameController) 
			: base(log)
		{
			_gameController = gameController;
		}

		override public void Execute(object actionData)
		{
			base.Execute(actionData);

            if (_gameController.sessionNumber >= data.session)
            {
                actionEnd();
            }
		}
    }
}
