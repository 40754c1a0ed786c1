/*
 * Keeps one list of messages per message source, with at most one entry per source id, for
 * buildings, PvP ships and tournaments. The lists are filled from player state and refreshed
 * whenever those state paths change, and each change raises onMessagesUpdated for its type.
 * Callers ask nextMessage whether a source may show now. The answer combines a per-type gap
 * between shows, a per-message replay time and the show duration, all read from the
 * custom_messages settings as fixed or random second counts. When a message must wait, one
 * scheduler task per type raises onMessagesUpdated again at the closest due time. It also lists
 * the templates the player can choose and sends chosen building and defender messages to the
 * server along with a stat event.
 */
using System;
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Data.Server.Battle;
using Data.Settings;
using Game;
using Game.Stat;
using Platform.Storage;
using Server;

namespace GameGUI.TauntMessage
{
	public class TauntMessageModel : ServerModel, ITauntMessageModel
	{
		/// <summary>
		/// Returned by getScheduleTimer when a shown message has no replay configured; nextMessage
		/// then schedules no retry.
		/// </summary>
		private const int InfiniteTimeout = 9999;

		private const string LogTag = "TauntMessageModel";
		
		private const string PvPShipsPath = "pvp_ships";
		private const string PvPBuildingsPath = "pvp_buildings.by_id";
		private const string TournamentsPath = "tournaments.available";
		
		/// <summary>
		/// Lowercase MessageSource names used as settings keys and indexed by (int)type, so lookups
		/// assume the enum's values are 0, 1, 2 and so on.
		/// </summary>
		private string[] Keys;

		private readonly ILog _log;
		private readonly IScheduler _scheduler;
		private readonly IPlayerState _playerState;
		private readonly ISimpleLibrary<TauntMessageTemplate> _tauntMessageLibrary;
		private readonly Random _rnd = new Random();
		private readonly List<ISchedulerTask> _updateTasks = new List<ISchedulerTask>();
		private readonly Dictionary<MessageSource, List<TauntMessageData>> _messages =
			new Dictionary<MessageSource, List<TauntMessageData>>();
		
		/// <summary>
		/// Per-type gap in seconds between two shows, rolled lazily from settings; 0 means not
		/// rolled yet or no gap configured.
		/// </summary>
		private int[] _betwixt;

		private readonly int _showTime;
		private readonly CustomMessageSettings _settings;

		public event Action<MessageSource> onMessagesUpdated;

		public int showTime
		{
			get
			{
				return _showTime;
			}
		}

		public string currentDefendersMessage
		{
			get
			{
				return _playerState.state.defenders == null
					? null
					: _playerState.state.defenders.message;
			}
		}

		public TauntMessageModel(ILog log, IServer server, IScheduler scheduler, 
								 Core.IEventDispatcher eventDispatcher, IPlayerState playerState,
								 IGameSettingsServer settings, ISimpleLibrary<TauntMessageTemplate> tauntMessageLibrary)
			: base(log, server)
		{
			_log = log;
			_scheduler = scheduler;
			_playerState = playerState;
			_tauntMessageLibrary = tauntMessageLibrary;
			
			// Missing settings fall back to a default object, so the timeout lookups below always
			// have an object to read.
			_settings = settings.settings.custom_messages ?? new CustomMessageSettings();
			_showTime = _settings.show_time;
			setSettingsKeys();

			// A new game clears the shown mark on the player's own tournament message, so
			// nextMessage can offer it again.
			eventDispatcher.addEventListener("game_start_received",
				delegate { clearShownTime(MessageSource.Tournament, _playerState.id); } );

			// Each handler runs once with null arguments to load the current state before its path
			// is tracked.
			onBuildingsStateChangedHandler(null, null);
			onPvpShipsStateChangedHandler(null, null);
			onTournamentsStateChangedHandler(null, null);

			stateChangeTrack(PvPShipsPath, onPvpShipsStateChangedHandler);
			stateChangeTrack(PvPBuildingsPath, onBuildingsStateChangedHandler);
			stateChangeTrack(TournamentsPath, onTournamentsStateChangedHandler);
		}

		public override void Dispose()
		{
			stateChangeTrackCancel(PvPShipsPath, onPvpShipsStateChangedHandler);
			stateChangeTrackCancel(PvPBuildingsPath, onBuildingsStateChangedHandler);
			stateChangeTrackCancel(TournamentsPath, onTournamentsStateChangedHandler);
			
			base.Dispose();
		}

		public List<TauntMessageTemplate> getSettableMessages(Category category)
		{
			// The player's available messages are the keys of this dictionary; ids without a
			// template are skipped.
			var available = _playerState.state.custom_messages;
			if (available == null || available.available == null)
			{
				return new List<TauntMessageTemplate>(0);
			}
			
			var result = new List<TauntMessageTemplate>(available.available.Count);
			
			foreach (var availableData in available.available)
			{
				var templateId = availableData.Key;
				
				var template = _tauntMessageLibrary.itemById(templateId);
				if (template == null)
				{
					continue;
				}
				
				// A template with no category fits every category, and one whose category does not
				// parse is logged and left out.
				if (string.IsNullOrEmpty(template.category))
				{
					result.Add(template);
				}
				else
				{
					Category templateCategory;
					if (!Utils.tryParseEnum(template.category, out templateCategory))
					{
						_log.LogErrorFormat(LogTag, "unknown category '{0}'", template.category);
					}
					else if (templateCategory == category)
					{
						result.Add(template);
					}
				}
			}

			// Sorted by message_id, so the order does not follow dictionary order.
			result.Sort((item1, item2) => item1.message_id.CompareTo(item2.message_id));
			
			return result;
		}

		/// <summary>
		/// Seconds until the next message of this type may start: the last shown time of any
		/// message of the type, plus the cached gap, plus the show time, minus now. A result of
		/// zero or less means a show is allowed now. Example: shown 10 s ago, gap 20 and show time
		/// 5 give -10 + 20 + 5 = 15.
		/// </summary>
		public int typeTimeout(MessageSource type)
		{
			var typeIndex = (int)type;
			
			if (_betwixt[typeIndex] == 0)
			{
				_betwixt[typeIndex] = getTimeout(_settings.betwixt, type);
			}

			if (_betwixt[typeIndex] == 0)
			{
				return 0;
			}

			var shownTime = getLastShownTime(type);
			// With nothing shown yet the gap is dropped, so a new value is rolled next time.
			if (shownTime == null)
			{
				_betwixt[typeIndex] = 0;
				return 0;
			}

			// This is negative once the last show is in the past; Math.Ceiling rounds it up, e.g.
			// -10.4 becomes -10.
			var delta = (shownTime.Value - DateTime.UtcNow);
			return (int)Math.Ceiling(delta.TotalSeconds) + _betwixt[typeIndex] + _showTime;
		}

		/// <summary>
		/// Returns the stored message for sourceId when it may show now, with showDelay rolled from
		/// the delay settings; otherwise it returns null. A positive wait other than
		/// InfiniteTimeout schedules a later onMessagesUpdated for the type.
		/// </summary>
		public TauntMessageData nextMessage(MessageSource type, string sourceId, out int showDelay)
		{
			showDelay = 0;
			
			if (string.IsNullOrEmpty(sourceId))
			{
				_log.LogError(LogTag, "empty sourceId");
				return null;
			}

			var currentMessages = messagesByType(type);
			if (currentMessages == null)
			{
				return null;
			}
			
			var message = currentMessages.Find(item => string.CompareOrdinal(item.sourceId, sourceId) == 0);
			if (message == null)
			{
				return null;
			}

			// не показывать аватарку игрока, если его сообщение не изменилось с прошлого раза
			if (type == MessageSource.Tournament && sourceId == _playerState.id && 
				message.shownTime != null)
			{
				return null;
			}
			
			var seconds = getScheduleTimer(type, message);
			if (seconds <= 0)
			{
				showDelay = getTimeout(_settings.delay, type);
				
				// Resetting and re-rolling the gap gives the next wait a fresh value when the
				// setting is a range.
				_betwixt[(int)type] = 0;
				typeTimeout(type);
				
				return message;
			}
			
			// InfiniteTimeout means the message will not replay, so no update is scheduled.
			if (seconds != InfiniteTimeout)
			{
				setClosestUpdateTime(type, seconds);
			}

			return null;
		}

		public void setBuildingMessage(string type, string messageId)
		{
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(messageId))
			{
				return;
			}

			var message = new SMPVPBuildingSendMessage(type, messageId);
			_server.sendMessage(message);

			// Building messages also record the building type in the stat event; defender messages
			// leave it out.
			sendStat(messageId, MessageSource.Building.ToString(), type);
		}

		public void setDefendersMessage(string messageId)
		{
			if (string.IsNullOrEmpty(messageId))
			{
				return;
			}

			var message = new SMDefendersSetMessage(messageId);
			_server.sendMessage(message);
			
			sendStat(messageId, "Defenders");
		}

		/// <summary>
		/// Scheduler callback; the task parameter is the MessageSource given in
		/// setClosestUpdateTime.
		/// </summary>
		private void update(object typeObj)
		{
			if (onMessagesUpdated != null)
			{
				onMessagesUpdated((MessageSource)typeObj);
			}
		}
		
		/// <summary>
		/// Only changes the list when this exact pair of source and message is not stored yet.
		/// Repeated state updates with the same message therefore keep shownTime and raise no
		/// event. Empty ids are ignored, so this path never removes an entry.
		/// </summary>
		private void addNotExists(MessageSource type, string sourceId, string messageId, object additionalData)
		{
			if (string.IsNullOrEmpty(messageId))
			{
				return;
			}
			
			var currentMessages = messagesByType(type);
			var isReplaced = currentMessages == null || 
			                 currentMessages.Find(item => 
				                 string.CompareOrdinal(item.sourceId, sourceId) == 0 && 
				                 string.CompareOrdinal(item.messageId, messageId) == 0) == null;
			
			if (isReplaced)
			{
				addOrReplace(type, sourceId, messageId, additionalData);
			}
		}

		/// <summary>
		/// Updates the entry for sourceId through replaced, or appends a new one, then logs the
		/// list and raises onMessagesUpdated. An empty messageId removes an existing entry and adds
		/// nothing.
		/// </summary>
		private void addOrReplace(MessageSource type, string sourceId, string messageId, object additionalData)
		{
			if (string.IsNullOrEmpty(sourceId))
			{
				_log.LogErrorFormat(LogTag, "empty sourceId for messageId '{0}'", messageId);
				return;
			}

			var currentMessages = messagesByType(type);
			if (currentMessages == null)
			{
				currentMessages = new List<TauntMessageData>();
				_messages.Add(type, currentMessages);
			}

			if (!replaced(currentMessages, sourceId, messageId))
			{
				if (string.IsNullOrEmpty(messageId))
				{
					return;
				}
				
				var newMessage = new TauntMessageData(_tauntMessageLibrary)
				{
					sourceId = sourceId, 
					messageId = messageId,
					additionalData = additionalData
				};
				currentMessages.Add(newMessage);
			}
			
			_log.LogFormat(LogTag, "messages for '{0}' updated to '{1}'", type, 
				currentMessages.enumerableToString(item => string.Format("{0}:{1}", item.sourceId, item.messageId)));
			
			update(type);
		}

		/// <summary>
		/// Finds the first entry for sourceId. An empty messageId removes it; otherwise the new id
		/// is set and shownTime is cleared so the message counts as unseen. Returns whether an
		/// entry was found.
		/// </summary>
		private bool replaced(List<TauntMessageData> currentMessages, string sourceId, string messageId)
		{
			for (int i = 0; i < currentMessages.Count; i++)
			{
				var currentMessage = currentMessages[i];
				if (string.CompareOrdinal(currentMessage.sourceId, sourceId) != 0)
				{
					continue;
				}
				
				if (string.IsNullOrEmpty(messageId))
				{
					currentMessages.RemoveAt(i);
				}
				else
				{
					currentMessage.shownTime = null;
					currentMessage.messageId = messageId;
				}
				
				return true;
			}
			
			return false;
		}

		private void onBuildingsStateChangedHandler(string command, Dictionary<string, object> message)
		{
			// Every building goes through addOrReplace, so each change on this path clears
			// shownTime for all building messages, including unchanged ones.
			var buildings = _playerState.state.pvp_buildings.by_id;
			if (buildings == null)
			{
				return;
			}
			
			foreach (var buildingItem in buildings)
			{
				var building = buildingItem.Value;
				var data = building == null ? null : building.building_data;
				if (building == null || data == null)
				{
					continue;
				}
					
				addOrReplace(MessageSource.Building, buildingItem.Key, data.message, null);
			}
		}

		private void onPvpShipsStateChangedHandler(string command, Dictionary<string, object> message)
		{
			var shipsGroups = _playerState.state.pvp_ships;
			if (shipsGroups == null)
			{
				return;
			}
			
			foreach (var shipGroupItem in shipsGroups)
			{
				var group = shipGroupItem.Value;
				
				if (group.active == null)
				{
					continue;
				}

				foreach (var shipItem in group.active)
				{
					var shipData = shipItem.Value;
					// Ship messages are keyed by the attacking user's id; additionalData carries
					// that id and the ship group key.
					var attackerId = shipData.user_id.ToString();
					addNotExists(MessageSource.PvPShip, attackerId, shipData.message, new []{ attackerId,
						shipGroupItem.Key });
				}
			}
		}

		private void onTournamentsStateChangedHandler(string command, Dictionary<string, object> message)
		{
			var tournaments = _playerState.state.tournaments.active;
			if (tournaments == null)
			{
				return;
			}
			
			foreach (var tourItem in tournaments)
			{
				var tournament = tourItem.Value;
				if (tournament == null || tournament.users == null)
				{
					continue;
				}

				foreach (var userItem in tournament.users)
				{
					var user = userItem.Value;
					// Tournament messages are keyed by user id; additionalData carries the user id
					// and the tournament key.
					addNotExists(MessageSource.Tournament, userItem.Key, user.message, new []{ userItem.Key,
						tourItem.Key });
				}
			}
		}

		private List<TauntMessageData> messagesByType(MessageSource type)
		{
			List<TauntMessageData> messages;
			_messages.TryGetValue(type, out messages);
			return messages;
		}

		/// <summary>
		/// Latest shownTime among the type's messages, or null when none has been shown.
		/// </summary>
		private DateTime? getLastShownTime(MessageSource type)
		{
			var list = messagesByType(type);
			if (list == null)
			{
				return null;
			}

			DateTime? result = null;
			
			for (int i = 0; i < list.Count; i++)
			{
				var item = list[i];
				if (item.shownTime == null)
				{
					continue;
				}

				if (result == null || item.shownTime > result)
				{
					result = item.shownTime;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Seconds until this message may show. For an unseen message this is just the type gap.
		/// For a seen one it is the later of the type gap and its replay time, where the replay
		/// time is shownTime plus a replay timeout plus the show time, and an expired replay time
		/// is recomputed. Example: shown at T with replay 60 and show time 5 gives T + 65, which at
		/// T + 20 is 45 seconds and wins over a 15 second gap.
		/// </summary>
		private int getScheduleTimer(MessageSource type, TauntMessageData message)
		{
			var regularTimer = typeTimeout(type);
			if (message.shownTime == null)
			{
				return regularTimer;
			}

			if (message.replayAtTime != null && message.replayAtTime.Value < DateTime.UtcNow)
			{
				message.replayAtTime = null;
			}

			if (message.replayAtTime == null)
			{
				var replayTimeout = getTimeout(_settings.replay, type);
				if (replayTimeout > 0)
				{
					message.replayAtTime = message.shownTime.Value.AddSeconds(replayTimeout + _showTime);
				}
			}

			if (message.replayAtTime != null)
			{
				var replaySeconds = (int)Math.Ceiling((message.replayAtTime.Value - DateTime.UtcNow).TotalSeconds);
				return Math.Max(regularTimer, replaySeconds);
			}
			
			return InfiniteTimeout;
		}

		/// <summary>
		/// Reads the timeout for type from a map of lowercase type name to seconds. One value is
		/// used as is; two or more pick Random.Next(first, second), which excludes the upper bound,
		/// so [10, 20] gives 10 to 19. A missing key or an empty list gives 0.
		/// </summary>
		private int getTimeout(Dictionary<string, List<int>> values, MessageSource type)
		{
			if (values == null)
			{
				return 0;
			}
			
			int timeout = 0;
			List<int> interval;
			if (values.TryGetValue(Keys[(int)type], out interval))
			{
				if (interval.Count == 1)
				{
					timeout = interval[0];
				}
				else if (interval.Count != 0)
				{
					timeout = _rnd.Next(interval[0], interval[1]);
				}
			}

			return timeout;
		}

		/// <summary>
		/// Keeps one scheduler task per type and only moves it earlier. Example: with 30000 ms left
		/// and seconds = 10 the task is reset to 10000 ms; with 5000 ms left it stays.
		/// </summary>
		private void setClosestUpdateTime(MessageSource type, int seconds)
		{
			var messageUpdateTask = _updateTasks.Find(item => (MessageSource)item.parameter == type);
			var ms = seconds * 1000;
			if (messageUpdateTask == null)
			{
				var task = _scheduler.schedule(ms, update, type);
				_updateTasks.Add(task);
			}
			else
			{
				var oldMs = _scheduler.until(messageUpdateTask);
				if (oldMs < 0 || oldMs > ms)	// < 0 when was elapsed
				{
					_scheduler.reset(messageUpdateTask, ms);
				}
			}
		}
		
		/// <summary>
		/// Must run before any timeout lookup, since _betwixt is sized from the same count of
		/// names.
		/// </summary>
		private void setSettingsKeys()
		{
			Keys = Enum.GetNames(typeof(MessageSource));
			for(int i = 0; i < Keys.Length; i++)
			{
				Keys[i] = Keys[i].ToLower();
			}
			_betwixt = new int[Keys.Length];
		}

		private void clearShownTime(MessageSource type, string sourceId)
		{
			var currentMessages = messagesByType(type);
			if (currentMessages == null)
			{
				return;
			}
			
			var message = currentMessages.Find(item => string.CompareOrdinal(item.sourceId, sourceId) == 0);
			if (message == null)
			{
				return;
			}

			message.shownTime = null;
		}
		
		/// <summary>
		/// Builds the stat event for setting a message; building_type is added only when given.
		/// </summary>
		private void sendStat(string messageId, string type, string building_type = "")
		{
			var statEvent = new StatEvent(StatEventType.player_message, new List<EventField>());
			statEvent.customFields.Add(new EventField( "message_id", EventFieldType.s, messageId ));
			statEvent.customFields.Add( new EventField( "reason", EventFieldType.td16, "set_message" ) );
			statEvent.customFields.Add( new EventField( "message_source", EventFieldType.td16, type ) );
			if ( !string.IsNullOrEmpty( building_type ) )
				statEvent.customFields.Add( new EventField( "building_type", EventFieldType.pd, building_type ) );

			TheGame.ioc.getClass<IStat>().sendEvent( statEvent, StatFieldsName.FieldGroups.Server );
		}
	}
}
