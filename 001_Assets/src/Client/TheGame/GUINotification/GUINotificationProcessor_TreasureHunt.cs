/*
 * Turns treasure-hunt state changes into a reward badge and start and finish popups.
 * eventsAvalibleBefore holds the availability seen on the previous pass and is primed in the
 * constructor before subscribing. Each after-pass sets the reward badge from the model. A
 * false-to-true edge enqueues a start popup and a true-to-false edge enqueues a finish popup; the
 * new value is then stored. The start popup is also gated by an event id saved locally under
 * NotificationSaveKey.
 */
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Game;
using GameGUI.Windows.TreasureHunt;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_TreasureHunt : GUINotificationProcessor
	{
		private const string LogTag = "GUINotificationAggregator";
		private const string TreasureHuntPath = "thunt";
		private const string NotificationSaveKey = "treasure_hunt_last_event_shown_notification.json";

		/// <summary>
		/// Record saved locally, holding the id of the last event whose start popup was enqueued.
		/// </summary>
		private class ShownNotificationInfo
		{
			public int event_id;
		}

		private readonly IPlayerState _playerState;
		private readonly ITreasureHuntModel _model;
		private readonly IGameModel _gameModel;
                private bool eventsAvalibleBefore;
               
                public GUINotificationProcessor_TreasureHunt(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			Server.IServer server,
			IPlayerState playerState,
			ITreasureHuntModel model,
			IGameModel gameModel
       		) : base(guiNotificationAggregator, log, server)
                {
			_playerState = playerState;
			_model = model;
			_gameModel = gameModel;

			eventsAvalibleBefore = _model.isEventsAvalible();

			stateChangeTrack(TreasureHuntPath, onTreasureHuntBefore, onTreasureHuntAfter);
			// eventsAvalibleBefore is already primed, so this startup pass enqueues no popup and
			// only sets the reward badge.
			onTreasureHuntAfter(string.Empty, null);
                }

		protected GOTreasureHunt thunt { get { return _playerState.state.thunt; } }

		public override void Dispose()
		{
			base.Dispose ();
			stateChangeTrackCancel (TreasureHuntPath, onTreasureHuntBefore, onTreasureHuntAfter);
                }

		private void onTreasureHuntBefore(string path, Dictionary<string, object> message)
		{
		}
		private void onTreasureHuntAfter(string path, Dictionary<string, object> message)
		{
			_guiNotificationAggregator.notificationsForType (NotificationType.TreasureHuntReward, _model.hasCurrentReward()?
			                                                 new List<string>{ NotificationType.TreasureHuntReward.ToString() }:null);

			var eventsAvalible = _model.isEventsAvalible ();
			if (!eventsAvalibleBefore && eventsAvalible) 
			{
				var notificationInfo = _gameModel.localLoad<ShownNotificationInfo> (NotificationSaveKey);
				// Enqueues when nothing was saved yet or the active event differs from the saved
				// one. Example: saved id 7 with active event 8 enqueues and saves 8; active event
				// 7 again enqueues nothing.
				if(notificationInfo == null || (thunt.event_active != null && notificationInfo.event_id != thunt.event_active.event_id))
				{
					_guiNotificationAggregator.enqueue (new NotificationQueueItemData{
						type = NotificationQueueItemData.Type.TreashureHuntStart
					});

					_gameModel.localSave(
						new ShownNotificationInfo{event_id = thunt.event_active.event_id},
						NotificationSaveKey);
				}
			} else if (eventsAvalibleBefore && !eventsAvalible) {
				_guiNotificationAggregator.enqueue (new NotificationQueueItemData {
					type = NotificationQueueItemData.Type.TreashureHuntFinish
				});
			}
			// Stored after both checks so the next pass compares against this one.
			eventsAvalibleBefore = eventsAvalible;
		}
	}
}
