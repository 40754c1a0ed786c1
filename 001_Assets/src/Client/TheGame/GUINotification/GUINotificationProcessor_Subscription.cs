/*
 * Tracks which active subscriptions are claimable and turns newly claimable ones into popups. The
 * before handler records the claimable keys in activeSubscriptions just before a state change. The
 * after handler recomputes them, sets them as the ShopSubscription badge, and enqueues a popup for
 * each key missing from the recorded list. The comparison only holds when the before handler runs
 * first.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Subscription:GUINotificationProcessor
	{
		private const string SubscriptionCurrentPath = "subscriptions.active";

		private readonly IPlayerState _playerState;

		/// <summary>
		/// Claimable keys captured by the before handler; read only by the after handler.
		/// </summary>
		private List<string> activeSubscriptions = new List<string> ();

		public GUINotificationProcessor_Subscription(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			Server.IServer server,
			IPlayerState playerState)
			:base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;

			stateChangeTrack(SubscriptionCurrentPath, onSubscriptionChangedBefore, onSubscriptionChangedAfter);
			// No before-pass has run yet, so activeSubscriptions is empty and every subscription
			// that is already claimable is enqueued once.
			onSubscriptionChangedAfter(null, null);
		}

		public override void Dispose ()
		{
			base.Dispose ();
			stateChangeTrackCancel (SubscriptionCurrentPath, onSubscriptionChangedBefore, onSubscriptionChangedAfter);
		}

		private void onSubscriptionChangedBefore(string command, Dictionary<string, object> message)
		{
			activeSubscriptions.Clear();

			// With no subscription data, the snapshot stays empty.
			if (_playerState.state.subscriptions == null || _playerState.state.subscriptions.active == null)
			{
				return;
			}

			foreach (var subscription in _playerState.state.subscriptions.active)
			{
				if(subscription.Value == null)
				{
					continue;
				}

				if(subscription.Value.isClaimable)
				{
					activeSubscriptions.Add(subscription.Key);
				}
			}
		}

		private void onSubscriptionChangedAfter(string command, Dictionary<string, object> message)
		{
			if (_playerState.state.subscriptions == null || _playerState.state.subscriptions.active == null) 
			{
				// With no subscription data, the badge type is cleared.
				_guiNotificationAggregator.notificationsForType (NotificationType.ShopSubscription, null);

				return;
			}

			var subscriptions = new List<string> ();

			foreach (var subscription in _playerState.state.subscriptions.active)
			{
				if(subscription.Value == null)
				{
					continue;
				}

				if(subscription.Value.isClaimable)
				{
					subscriptions.Add(subscription.Key);
				}
			}

			_guiNotificationAggregator.notificationsForType (NotificationType.ShopSubscription, subscriptions);

			// Example: claimable {a} before and {a, b} after enqueues only b.
			for(var i = 0; i < subscriptions.Count; i++)
			{
				if(activeSubscriptions.Contains(subscriptions[i]))
				{
					continue;
				}

				_guiNotificationAggregator.enqueue (new NotificationQueueItemData {
					type = NotificationQueueItemData.Type.ShopSubscription,
					id = subscriptions[i]
				});
			}
		}
	}
}
