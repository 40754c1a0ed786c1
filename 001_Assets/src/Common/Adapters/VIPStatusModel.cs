/*
 * Tracks the player's VIP levels for each VIPStatusType and reports level-ups to the GUI. The
 * constructor takes a snapshot of the current levels and queues every type with a nonzero level
 * whose level-up was not yet shown, using flags loaded from remote storage. The "vip_status"
 * server handler compares new levels with that snapshot, raises the events and then refreshes the
 * snapshot. levelUpShown writes the shown flags back under the same key.
 */
using System;
using Common;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game;
using Game.VIPStatus;
using Server;

namespace GameGUI.Windows.VIPStatus
{
	public class VIPStatusModel: ServerModel, IVIPStatusModel
	{
		private const string InitShownKey = "vip_model_init_shown";
		private readonly IPlayerState _playerState;
		private readonly IEventDispatcher _eventDispatcher;
		private readonly IGameModel _gameModel;
		private GOVIPStatusType[] _types;
		/// <summary>
		/// Types whose level-up is waiting to be shown, filled by the constructor and by
		/// dataUpdate; it is exposed as-is through levelUpdated.
		/// </summary>
		private List<GOVIPStatusType> _levelUpdated = new List<GOVIPStatusType>();
		/// <summary>
		/// Last seen level per type; dataUpdate compares against it, so it must be refreshed after
		/// every comparison.
		/// </summary>
		private Dictionary<GOVIPStatusType, int> _oldStatuses = new Dictionary<GOVIPStatusType, int>();
		
		public VIPStatusModel(ILog log, IServer server, IPlayerState playerState, IEventDispatcher eventDispatcher, IGameModel gameModel) : base( log, server )
		{
			_playerState = playerState;
			_eventDispatcher = eventDispatcher;
			_gameModel = gameModel;
			_types = Utils.getEnumValues<GOVIPStatusType>();
			// Reads vip_status without a null check, so the player state must already hold it when
			// this model is built.
			updateOldStatuses();
			
			// Show level up to the user
			RemoteData data = null;
			try
			{
				data = _gameModel.remoteLoad<RemoteData>(InitShownKey);
			}
			catch { }
			// A failed or empty load falls back to an empty RemoteData, in which case every type
			// with a nonzero level counts as not shown.
			if (data == null)
				data = new RemoteData();
			
			for (int i = 0; i < _types.Length; i++)
			{
				GOVIPStatusType type = _types[i];
				int curLevel = vip_status.getValue(type);
				if (curLevel != 0 && !_levelUpdated.Contains(type))
				{
					string t = type.ToString();
					// A missing key and a stored false both mean the level-up was never shown.
					if (!data.shownTypes.ContainsKey(t) || !data.shownTypes[t])
						_levelUpdated.Add(type);
				}
			}
		}
		
		private GOVIPStatus vip_status
		{
			get
			{
				return _playerState.state.vip_status;
			}
		}
		
		public event Action onDataUpdate;
		public event Action<GOVIPStatusType, int> onLevelUp;
		
		[Game.UserStateHandler("vip_status")]
		public void dataUpdate(Dictionary<string, object> serverEvent)
		{
			if (vip_status == null)
				return;
			for (int i=0; i<_types.Length; i++)
			{
				GOVIPStatusType type = _types[i];
				int curLevel = vip_status.getValue(type);
				// Example: an old level of 2 and a new level of 3 dispatch "profile_update" once
				// for this type, then reach the level-up branch below. A drop from 3 to 2 only
				// dispatches "profile_update".
				if (curLevel != _oldStatuses[type])
					_eventDispatcher.executeEvent("profile_update", _playerState.id);
				if (curLevel > _oldStatuses[type])
				{
					if (!_levelUpdated.Contains(type))
						_levelUpdated.Add(type);
					if (onLevelUp != null)
						onLevelUp(type, curLevel);
				}
			}
			// Done after the loop so that every type is compared against the levels from before
			// this update.
			updateOldStatuses();
			
			if ( onDataUpdate != null )
				onDataUpdate();
		}

		private void updateOldStatuses()
		{
			for (int i=0; i<_types.Length; i++)
			{
				GOVIPStatusType type = _types[i];
				_oldStatuses[type] = vip_status.getValue(type);
			}
		}
		
		public void levelUpShown(List<GOVIPStatusType> shownTypes)
		{
			RemoteData data = null;
			try
			{
				data = _gameModel.remoteLoad<RemoteData>(InitShownKey);
			}
			catch { }
			if (data == null)
				data = new RemoteData();
			for (int i = 0; i < shownTypes.Count; i++)
				data.shownTypes[shownTypes[i].ToString()] = true;
			_gameModel.remoteSave(InitShownKey, data);
		}
		
		public List<GOVIPStatusType> levelUpdated
		{
			get
			{
				return _levelUpdated;
			}
		}

		public class RemoteData
		{
			public Dictionary<string, bool> shownTypes = new Dictionary<string, bool>();
		}
	}
}
