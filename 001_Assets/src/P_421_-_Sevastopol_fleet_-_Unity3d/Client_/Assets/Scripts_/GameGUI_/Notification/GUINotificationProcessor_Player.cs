namespace GameGUI.Notification
{
	using System.Collections.Generic;

	using Data.GameObjects;
	using Game;
	using Game.PvP.Building;
	using Game.Requirements;

	using Server;

	/// <summary>
	/// Обработчик счетчиков для игрока
	/// </summary>
	public class GUINotificationProcessor_Player : GUINotificationProcessor
	{
		private readonly IPlayerState _playerState;
		private readonly ISimpleLibrary<PvPBuildingTemplate> _pvpBuildingLibrary;

		public GUINotificationProcessor_Player(IGUINotificationAggregator guiNotificationAggregator, ILog log,
			IServer server, IPlayerState playerState, ISimpleLibrary<PvPBuildingTemplate> pvpBuildingLibrary)
			: base(guiNotificationAggregator, log, server)
		{
			this._playerState = playerState;
			this._pvpBuildingLibrary = pvpBuildingLibrary;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		[ServerMessageHandler("level_up")]
		private void levelUpReceiver(Dictionary<string, object> serverMessage)
		{
			int levelAfterLevelUp = _playerState.state.level;
			foreach (string pvpId in _pvpBuildingLibrary.keys)
			{
				PvPBuildingTemplate template = _pvpBuildingLibrary.itemById(pvpId);
				if (string.IsNullOrEmpty(template.inheritor))
				{
					continue;
				}

				int minLevel = RequirementsHelper.level(template.requirements);
				if (minLevel > 0 && minLevel == levelAfterLevelUp
				    && _playerState.state.regions.regionOpened(template.region))
				{
					_guiNotificationAggregator.notifyUpdated(NotificationType.PvPBuildingNew, pvpId);
				}
			}
		}
	}
}
