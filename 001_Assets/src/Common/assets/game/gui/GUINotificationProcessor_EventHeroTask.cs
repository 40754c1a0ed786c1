/*
 * Shows a badge for the hero-task event while a reward is waiting in the player's coupling
 * scheduler event. It checks once on construction and again on each model update until disposed.
 */
using System.Collections.Generic;

using Server;

namespace GameGUI.Notification
{
    public class GUINotificationProcessor_EventHeroTask : GUINotificationProcessor
    {
		const string LogTag = "GUINotificationAggregator";
	
        readonly Game.IPlayerState _playerState;
        readonly Game.HeroTaskEvent.IEventHeroTaskModel _model;

		public GUINotificationProcessor_EventHeroTask(IGUINotificationAggregator guiNotificationAggregator, ILog log, IServer server, Game.IPlayerState playerState, Game.HeroTaskEvent.IEventHeroTaskModel model, Game.IGameModel gameModel) : base(guiNotificationAggregator, log, server)
        {
            _playerState = playerState;
            _model = model;

            _model.onEventUpdate += checkReward;
            
            checkReward();
        }

        public override void Dispose()
        {
            base.Dispose();
            _model.onEventUpdate -= checkReward;
        }

        /// <summary>
        /// Each link from scheduler_events to reward.reward is checked for null. Only when all are
        /// present is the badge set, with the type name as its only id. Otherwise nothing is
        /// passed, so an existing badge is not cleared here.
        /// </summary>
        private void checkReward()
        {
            if(_playerState.state.scheduler_events != null && _playerState.state.scheduler_events.coupling != null && _playerState.state.scheduler_events.coupling.reward != null && _playerState.state.scheduler_events.coupling.reward.reward != null)
            {
                _guiNotificationAggregator.notificationsForType(NotificationType.EventHeroTask, new List<string>(){$"{NotificationType.EventHeroTask}"});
            }
        }
    }

}
