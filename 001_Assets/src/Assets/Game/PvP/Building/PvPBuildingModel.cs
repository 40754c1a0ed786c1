/*
 * Represents one PvP building chosen by buildingType. It sends preview, regroup, fortify and
 * reward-claim messages to the server and calls the callback on reply. From construction until
 * Dispose it watches player state under pvp_buildings.by_id and raises onPvpBuildingStateChanged
 * only when a changed key names this building.
 */
using System;
using System.Collections.Generic;

using Common;

using Data.Server.Battle;

using Game.Auxiliary;

using Server;

namespace Game.PvP.Building
{
	/// <summary>
	/// Одно PvP-здание (buildingType): превью с сервера, перегруппировка и укрепление защиты, получение дохода;
	/// lastState - здание по текущему состоянию игрока, onPvpBuildingStateChanged - его состояние изменилось
	/// </summary>
	public class PvPBuildingModel : ServerModel, IPvPBuildingModel
	{
		private const string LogTag = "PvPBuildingModel";
		private const string StatePath = "pvp_buildings.by_id";

		private readonly IPlayerState _playerState;
		private readonly ISimpleLibrary<PvPBuildingTemplate> _pvpBuildingsLibrary;

		public event Action<string> onPvpBuildingStateChanged;

		public string buildingType { get; set; }

		public PvPBuildingWrapper lastState
		{
			// Nothing is cached: each read builds a new wrapper, so keep it in a local when
			// reading several of its members.
			get { return PvPBuildingUtility.getPvPBuilding(_playerState, _pvpBuildingsLibrary, buildingType); }
		}

		public PvPBuildingModel(ILog log, IServer server, IPlayerState playerState, ISimpleLibrary<PvPBuildingTemplate> pvpBuildingsLibrary)
			: base(log, server)
		{
			_playerState = playerState;
			_pvpBuildingsLibrary = pvpBuildingsLibrary;

			// The subscription lasts until Dispose cancels it with the same path and handler.
			stateChangeTrack(StatePath, onBuildingsChanged);
		}

		public override void Dispose()
		{
			stateChangeTrackCancel(StatePath, onBuildingsChanged);
			base.Dispose();
		}

		public void pvpBuildingPreview(Action callback, Action<string> onError)
		{
			// buildingType is read when the message is built, so it must be set first. The reply
			// contents are ignored.
			_server.sendMessage(new SMPVPBuildingPreview(buildingType), (command, message) => callback(), onError, true);
		}

		public void pvpBuildingRegroup(Action callback, Action<string> onError)
		{
			_server.sendMessage(new SMPVPBuildingChangeTroops(buildingType), (command, message) => callback(), onError, true);
		}

		public void pvpBuildingEnhance(Action callback, Action<string> onError)
		{
			_server.sendMessage(new SMPVPBuildingFortify(buildingType), (command, message) => callback(), onError, true);
		}

		public void pvpBuildingClaimRewards(Action<RecompenseHelper> callback, Action<string> onError)
		{
			// The claim callback receives the rewards taken from the reply message.
			_server.sendMessage(new SMPVPBuildingClaimRewards(buildingType), (command, message) => callback(message.rewardFromUser()), onError, true);
		}

		private void onBuildingsChanged(string command, Dictionary<string, object> buildings)
		{
			// ключи изменения могут нести команду слияния (+, - ...) первым символом
			var changed = false;
			// For example, buildingType "b1" and changed keys {"b2", "b1"} set changed to true.
			foreach (var key in buildings.Keys)
				changed |= MergeObject.getFieldName(key) == buildingType;
			// With no buildingType set, the event is never raised.
			if (buildingType == null || !changed)
				return;

			_log.Log(LogTag, "state of " + buildingType + " changed by " + command);
			onPvpBuildingStateChanged?.Invoke(command);
		}
	}
}
