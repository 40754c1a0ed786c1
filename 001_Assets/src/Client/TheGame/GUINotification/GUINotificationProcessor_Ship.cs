/*
 * Watches the tech-tree buffs path. When a change arrives and no buff is still upgrading, it
 * raises the ship-upgrade badge and enqueues a TechTreeBuffUpdated popup.
 */
using System.Collections.Generic;
using Game;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Ship:GUINotificationProcessor
	{
		private const string UpgradeShipCabin = "tech_tree.buffs";
		private readonly IPlayerState _playerState;

		public GUINotificationProcessor_Ship(IGUINotificationAggregator guiNotificationAggregator, ILog log, Server.IServer server, IPlayerState playerState)
			:base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;
			stateChangeTrack(UpgradeShipCabin, onUpgradeShip);
		}

		public override void Dispose ()
		{
			base.Dispose ();
			stateChangeTrackCancel (UpgradeShipCabin, onUpgradeShip);
		}

		private void onUpgradeShip(string path, Dictionary<string, object> state)
		{
			// A null payload, or a set updating_buff, produces nothing. The popup id is the path
			// the change arrived on.
			if (state != null && _playerState.state.tech_tree.updating_buff == null) {
				_guiNotificationAggregator.notificationsForType (NotificationType.ShipUpgrade, new List<string>(){"shipUpgrade"});
				_guiNotificationAggregator.enqueue (new NotificationQueueItemData {
					type = NotificationQueueItemData.Type.TechTreeBuffUpdated,
					id = path
				});
			}
		}
	}
}
