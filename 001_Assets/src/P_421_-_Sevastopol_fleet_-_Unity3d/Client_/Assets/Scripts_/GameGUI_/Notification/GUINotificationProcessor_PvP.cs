namespace GameGUI.Notification
{
	using System.Collections.Generic;
	using System.Linq;
	using Data.GameObjects;
	using Game;
	using Game.PvP.Building;
	using Server;

	/// <summary>
	/// Обработчик счетчиков, зависящих от стейта пвп строений
	/// </summary>
	public class GUINotificationProcessor_PvP : GUINotificationProcessor
	{
		private const string PvpBuildingsPath = "pvp_buildings.by_id";

		private readonly IPlayerState _playerState;

		/// <summary>
		/// Snapshot taken before a state merge and compared with the state after it.
		/// </summary>
		private List<string> pvpBuildingsOwned = new List<string>();
		private List<string> pvpBuildingsHadRewards = new List<string>();

		public GUINotificationProcessor_PvP(IGUINotificationAggregator guiNotificationAggregator, ILog log,
			IServer server, IPlayerState playerState)
			: base(guiNotificationAggregator, log, server)
		{
			this._playerState = playerState;

			// Before runs ahead of the merge and After runs behind it, so the two lists describe
			// the old state.
			stateChangeTrack(PvpBuildingsPath, onPvpBuildingsChangedBefore, onPvpBuildingsChangedAfter);

			if (_playerState.state.pvp_buildings != null
				&& _playerState.state.pvp_buildings.by_id != null)
			{
				_guiNotificationAggregator.notificationsForType(
					NotificationType.PvPBuildingToCapture, _playerState.state.pvp_buildings.by_id.Keys.ToList());
			}

			// Capture starts with every building, and buildings already owned are removed. With
			// empty snapshots, every building that already has pending rewards is queued as a
			// reward.
			onPvpBuildingsChangedAfter(string.Empty, null);
		}

		public override void Dispose()
		{
			base.Dispose();

			this.stateChangeTrackCancel(PvpBuildingsPath, this.onPvpBuildingsChangedBefore, this.onPvpBuildingsChangedAfter);
		}

		private void onPvpBuildingsChangedBefore(string path, Dictionary<string, object> message)
		{
			pvpBuildingsOwned = new List<string>();
			pvpBuildingsHadRewards = new List<string>();

			if (_playerState.state.pvp_buildings != null
				&& _playerState.state.pvp_buildings.by_id != null)
			{
				foreach (var building in _playerState.state.pvp_buildings.by_id)
				{
					PvPBuildingState buildingState = building.Value;
					if (buildingState.userIsOwner(_playerState))
					{
						pvpBuildingsOwned.Add(building.Key);
					}
					if (buildingState.pending_rewards != null
						&& buildingState.pending_rewards.Count > 0)
					{
						pvpBuildingsHadRewards.Add(building.Key);
					}
				}
			}
		}

		private void onPvpBuildingsChangedAfter(string path, Dictionary<string, object> message)
		{
			List<string> pvpBuildingsOwnedAfter = new List<string>();
			List<string> pvpBuildingsHadRewardsAfter = new List<string>();

			if (_playerState.state.pvp_buildings != null
				&& _playerState.state.pvp_buildings.by_id != null)
			{
				foreach (var building in _playerState.state.pvp_buildings.by_id)
				{
					PvPBuildingState buildingState = building.Value;
					if (buildingState.userIsOwner(_playerState))
					{
						pvpBuildingsOwnedAfter.Add(building.Key);
					}
					if (buildingState.pending_rewards != null
						&& buildingState.pending_rewards.Count > 0)
					{
						pvpBuildingsHadRewardsAfter.Add(building.Key);
					}
				}
			}

			List<string> pvpBuildingsToCapture = _guiNotificationAggregator.notificationsForType(NotificationType.PvPBuildingToCapture);
			// Buildings owned before are put back to capture, and buildings owned after are taken
			// out. For example, before {A,B} and after {B}: A returns to capture and is queued as
			// lost, and B is removed.
			Common.Utils.executeForAll(pvpBuildingsOwned, pvpBuildingsToCapture.Add);
			Common.Utils.executeForAll(pvpBuildingsOwnedAfter, item =>
			{
				pvpBuildingsToCapture.RemoveAll(current => current == item);		
			});

			enqueueBuildingsNotifications(pvpBuildingsOwned, pvpBuildingsOwnedAfter, NotificationQueueItemData.Type.PvPBuildingLost);
			// Only buildings that gained pending rewards in this change are queued.
			enqueueBuildingsNotifications(pvpBuildingsHadRewardsAfter, pvpBuildingsHadRewards, NotificationQueueItemData.Type.PvPBuildingReward);

			_guiNotificationAggregator.notificationsForType(NotificationType.PvPBuildingToCapture, pvpBuildingsToCapture);
			_guiNotificationAggregator.notificationsForType(NotificationType.PvPBuildingReward, pvpBuildingsHadRewardsAfter);
		}

		/// <summary>
		/// Queues each id in list that is not in exclude.
		/// </summary>
		private void enqueueBuildingsNotifications(List<string> list, List<string> exclude, NotificationQueueItemData.Type type)
		{
			for (int i = 0; i < list.Count; i++)
			{
				string id = list[i];
				if (!exclude.Contains(id))
				{
					_guiNotificationAggregator.enqueue(new NotificationQueueItemData
					{
						type = type,
						id = id
					});
				}
			}
		}
	}
}
