/*
 * Reports a RegionNew update for each region key in a change to the opened-regions path that is
 * not yet in the player's opened regions.
 */
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Game;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Region:GUINotificationProcessor
	{
		private const string RegionsOpenedPath = "regions.opened";
		private readonly IPlayerState _playerState;

		public GUINotificationProcessor_Region(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			Server.IServer server,
			IPlayerState playerState)
			:base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;

			stateChangeTrack(RegionsOpenedPath, onRegionsChange, null);
			// The startup call passes a null message, so it reports nothing.
			onRegionsChange(string.Empty, null);
		}

		public override void Dispose ()
		{
			base.Dispose ();
			stateChangeTrackCancel (RegionsOpenedPath, onRegionsChange, null);
		}

		private void onRegionsChange (string path, Dictionary<string, object> message)
		{
			if (message != null)
			{
				foreach (var entry in message) 
				{
					// onRegionsChange sits in the slot that other processors fill with their
					// Before handler. The opened set checked here is therefore the one from before
					// the change, and a region already open produces no update.
					if (!_playerState.state.regions.opened.ContainsKey(Common.MergeObject.getFieldName(entry.Key))) 
					{
						_guiNotificationAggregator.notifyUpdated (NotificationType.RegionNew, Common.MergeObject.getFieldName(entry.Key));
					}
				}
			}
		}
	}
}
