namespace GameGUI.Notification
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Core;
	using Data.GameObjects;
	using Data.GameObjects.Chat;
	using Game;
	using Game.Chat;
	using Game.Requirements;
	using Game.TechTree;
	using GameGUI.Windows;
	using GameGUI.Windows.Chat;
	using Server;
	using Game.Quest;

	/// <summary>
	/// Нотификатор, счетчики которых зависят от эвентов из клиентской fsm
	/// </summary>
	public class GUINotificationProcessor_Events : GUINotificationProcessor
	{
		private const string RemoteChatDataFile = "storage_chat";

		private readonly IEventDispatcher _eventDispatcher;
		private readonly IChatModel _chatModel;
		private readonly IGameModel _gameModel;
		private readonly IQuestsModel _questModel;

		private readonly LazyInjection<ITechTreeModel> _techTreeModel =
			new LazyInjection<ITechTreeModel>();

		private Dictionary<string, int> _roomSubscribeCount = new Dictionary<string, int>();
		
		public GUINotificationProcessor_Events(IGUINotificationAggregator guiNotificationAggregator,
			ILog log, IServer server, IEventDispatcher eventDispatcher, IChatModel chatModel,
			IGameModel gameModel, IQuestsModel questModel)
			: base(guiNotificationAggregator, log, server)
		{
			_eventDispatcher = eventDispatcher;
			_chatModel = chatModel;
			_gameModel = gameModel;
			_questModel = questModel;

			// Each listener added here has a matching removal in Dispose; keep the two lists in
			// step.
			_eventDispatcher.addEventListener("quest_finished", notifyQuestFinished);
			_eventDispatcher.addEventListener("helpshift_notification_update", onUpdateHelpshiftNotificationCount);
			_eventDispatcher.addEventListener("global_flags_changed", onGlobalFlagsUpdated);
			_eventDispatcher.addEventListener("global_flags_changed", notifyStartShip);
			_eventDispatcher.addEventListener("new_message_notif_gui", onNewMessages);
			_eventDispatcher.addEventListener("delete_message_notif_gui", removeChatNotification);
			_eventDispatcher.addEventListener("seen_message_notif_gui", seenChatNotification);
			_eventDispatcher.addEventListener("new_message_notif_queue", onPrivateMessageSend);
			
			// Runs after the listeners are attached, so chat events raised during the start check
			// are handled.
			getNotifOnStartRooms(_chatModel.chat);
		}

		public override void Dispose()
		{
			base.Dispose();
			
			_eventDispatcher.removeEventListener("quest_finished", notifyQuestFinished);
			_eventDispatcher.removeEventListener("helpshift_notification_update", onUpdateHelpshiftNotificationCount);
			_eventDispatcher.removeEventListener("global_flags_changed", onGlobalFlagsUpdated);
			_eventDispatcher.removeEventListener("global_flags_changed", notifyStartShip);
			_eventDispatcher.removeEventListener("new_message_notif_gui", onNewMessages);
			_eventDispatcher.removeEventListener("delete_message_notif_gui", removeChatNotification);
			_eventDispatcher.removeEventListener("seen_message_notif_gui", seenChatNotification);
			_eventDispatcher.removeEventListener("new_message_notif_queue", onPrivateMessageSend);

			_chatModel.onReceiveEmptyHistory -= onReceiveEmptyHistory;
			
			// Unsubscribes from every room that ever had a counter, including rooms whose counter
			// already reached zero.
			if (_roomSubscribeCount != null)
			{
				List<string> _roomSubscribeCountKeys = new List<string>(_roomSubscribeCount.Keys);
				for (var i = 0; i < _roomSubscribeCountKeys.Count; i++)
				{
					_chatModel.remove(_roomSubscribeCountKeys[i],
						chatMessagesReceived);
				}
			}
		}
		
		private void getNotifOnStartRooms(GOChat chat)
		{
			// The static map is reset on every construction. getNotifOnStartRoom fills it with
			// Add, which throws on a repeated key, so each room must pass through there only once
			// per reset.
			ChatHelper.lastSeenMessages = new Dictionary<string, MessageID>();

			if (_chatModel.remoteChatStorage.viewedRooms == null)
			{
				_chatModel.remoteChatStorage.viewedRooms = new Dictionary<string, MessageID>();
			}
			
			if (chat != null && chat.rooms != null)
			{
				var itemsToRemove = new List<string>();
				itemsToRemove.AddRange(_guiNotificationAggregator.notificationsForType(NotificationType.Chat));
				foreach (var notification in itemsToRemove)
				{
					if (!chat.rooms.ContainsKey(notification))
					{
						removeChatNotification(notification);
					}
				}
				
				clanChatsSubscribe(chat);

				foreach (var room in chat.rooms)
				{
					// Non-clan rooms, and clan rooms with no pending history request, are checked
					// now. The rest are checked in roomMessage once all requested chunks have
					// arrived.
					if (!needUploadHistoryForStartNotifications(room.Value) ||
						!_roomSubscribeCount.ContainsKey(room.Key) || _roomSubscribeCount[room.Key] <= 0)
					{
						getNotifOnStartRoom(room.Key);
					}
				}
			}
		}

		private void getNotifOnStartRoom(string roomId)
		{
			var chat = _chatModel.chat;
			if (chat != null && chat.rooms != null && chat.rooms.ContainsKey(roomId))
			{
				var roomsToChange = new List<string>();

				var room = _chatModel.chat.rooms[roomId];

				ChatHelper.lastSeenMessages.Add(roomId, _chatModel.remoteChatStorage.getViewedRooms(roomId));

				var lastMsg = getLastMsg(room);
				// This chunk pair clears the room's notification instead of being compared with
				// the viewed position.
				if (lastMsg.chunk == 1 && lastMsg.chunk_ident == -1)
				{
					roomsToChange.Remove(roomId);
					removeChatNotification(roomId);
				}
				else
				{
					if (_chatModel.remoteChatStorage.viewedRooms.ContainsKey(roomId))
					{
						var messageId = _chatModel.remoteChatStorage.viewedRooms[roomId];
						// The room is unread when the viewed position is older. For example,
						// viewed (3,2) against last (3,7) or (4,0) notifies, but viewed (3,7) does
						// not.
						if (messageId.chunk < lastMsg.chunk ||
						    (messageId.chunk == lastMsg.chunk && messageId.chunk_ident < lastMsg.chunk_ident))
						{
							roomsToChange.Add(roomId);
						}
					}
					else
					{
						roomsToChange.Add(roomId);
					}
				}

				// Viewed entries for rooms that no longer exist are dropped from storage and from
				// the notification list.
				var viewedRooms = Common.Utils.keys(_chatModel.remoteChatStorage.viewedRooms);
				foreach (var viewedRoomId in viewedRooms)
				{
					if (!chat.rooms.ContainsKey(viewedRoomId))
					{
						roomsToChange.Remove(viewedRoomId);
						removeChatNotification(viewedRoomId);
					}
				}

				changeChatNotificationItems(roomsToChange);
			}
		}

		private bool needUploadHistoryForStartNotifications(ChatRoom room)
		{
			return room != null && room.type == RoomType.clan;
		}
		
		/// <summary>
		/// The counter holds the number of outstanding history requests per clan room. With
		/// last_history_chunk 5, chunks 5 and 4 are requested and the count is 2. With 1, only
		/// chunk 1 is requested. With 0, nothing is requested and the count stays 0.
		/// </summary>
		private void clanChatsSubscribe(GOChat chat)
		{
			if (chat != null && chat.rooms != null)
			{
				foreach (var room in chat.rooms)
				{
					if (needUploadHistoryForStartNotifications(room.Value))
					{
						int lastHistoryChunk = room.Value.last_history_chunk;
						_roomSubscribeCount[room.Key] = 0;
						if (lastHistoryChunk >= 1)
						{
							// Removing before subscribing, and -= before +=, keeps a repeated call
							// from attaching a handler twice.
							_chatModel.remove(room.Key, chatMessagesReceived);
							_chatModel.subscribe(room.Key, chatMessagesReceived);

							_chatModel.onReceiveEmptyHistory -= onReceiveEmptyHistory;
							_chatModel.onReceiveEmptyHistory += onReceiveEmptyHistory;

							_chatModel.getHistory(room.Key, lastHistoryChunk);
							_roomSubscribeCount[room.Key]++;
							if (lastHistoryChunk > 1)
							{
								_chatModel.getHistory(room.Key, lastHistoryChunk - 1);
								_roomSubscribeCount[room.Key]++;
							}
						}
					}
				}
			}
		}

		private void onReceiveEmptyHistory(string roomId)
		{
			roomMessage(roomId);
		}

		private void chatMessagesReceived(string roomId, List<Message> messages, int index)
		{
			// Only index -1 counts as a finished history request.
			if (index == -1) //каркас первый и самый важный
			{
				roomMessage(roomId);
			}
		}

		/// <summary>
		/// Counts down one finished request. At zero it unsubscribes and runs the unread check.
		/// Rooms without a positive counter are ignored.
		/// </summary>
		private void roomMessage(string roomId)
		{
			if (_roomSubscribeCount != null && _roomSubscribeCount.ContainsKey(roomId) && _roomSubscribeCount[roomId] > 0)
			{
				_roomSubscribeCount[roomId]--;
				if (_roomSubscribeCount[roomId] <= 0)
				{
					_chatModel.remove(roomId, chatMessagesReceived);
					getNotifOnStartRoom(roomId);
				}
			}
		}

		/// <summary>
		/// Falls back to the room's last_history_chunk fields when no history is loaded. Otherwise
		/// it takes the newest message by chunk, then chunk_ident, so (3,7) beats (3,2) and (2,9).
		/// </summary>
		private MessageID getLastMsg(ChatRoom room)
		{
			var roomId = room.last_history_chunk;
			var roomIdIdent = room.last_history_chunk_ident;

			var roomIds = new MessageID {chunk = roomId,chunk_ident = roomIdIdent};

			if (room.history == null)
			{
				return roomIds;
			}

			var sortedHistory = _chatModel.convertHistory(room.history);
			if (sortedHistory == null || sortedHistory.Count <= 0)
			{
				return roomIds;
			}
			
			sortedHistory = sortedHistory.OrderByDescending(x=>x.chunk).ThenByDescending(x=>x.chunk_ident).ToList();

			var lastMessage = sortedHistory.First();
			
			return new MessageID {chunk = lastMessage.chunk,chunk_ident = lastMessage.chunk_ident};
		}

		/// <summary>
		/// Merges with the current Chat list and skips duplicates. Muted rooms are not added, but
		/// muted rooms already in the list stay.
		/// </summary>
		private void changeChatNotificationItems(List<string> rooms)
		{
			var itemsToAdd = new List<string>();
			itemsToAdd.AddRange(_guiNotificationAggregator.notificationsForType(NotificationType.Chat));
			var remoteChatStorage = _chatModel.remoteChatStorage;
			if (rooms != null)
			{
				foreach (var roomId in rooms)
				{
					var roomMuted = remoteChatStorage != null && remoteChatStorage.isRoomOnMute(roomId);
					if (!roomMuted && !itemsToAdd.Contains(roomId))
					{
						itemsToAdd.Add(roomId);
					}
				}
			}

			_guiNotificationAggregator.notificationsForType(NotificationType.Chat, itemsToAdd);
		}
		
		private void notifyQuestFinished(object questIdObj)
		{
			// The cast throws if the payload is not a string.
			var questId = (string) questIdObj;
			var quest = _questModel.wrapQuest(questId);
			var showInGUI = quest.template.hasTag(QuestTags.interface_show);
			if (!showInGUI)
			{
				return;
			}
			
			// The daily_reward tag takes priority over the quest type.
			var type = quest.template.hasTag(QuestTags.daily_reward) ? NotificationType.QuestDailyReward
				: quest.type == QuestType.SimpleQuest
					? NotificationType.QuestFinished
					: NotificationType.EventQuestFinished;

			_guiNotificationAggregator.notifyUpdated(type, questId);
			// A finished simple quest also drops its QuestNew entry.
			if (type == NotificationType.QuestFinished)
			{
				_guiNotificationAggregator.removeNotification(NotificationType.QuestNew, questId);
			}
		}

		private void onUpdateHelpshiftNotificationCount(object notifCount)
		{
			var count = notifCount as string;
			// "0" clears the list. Any other value becomes the single item, so the count string
			// itself is stored.
			_guiNotificationAggregator.notificationsForType(
				NotificationType.SocialHelpshift,
				count == "0" ? null : new List<string> { count });
		}

		private void onGlobalFlagsUpdated(object dummy = null)
		{
			_guiNotificationAggregator.notifyUpdated();
		}

		private void notifyStartShip(object flagName)
		{
			if (flagName != null && flagName.ToString() == "tech_tree_lock" &&
			    _techTreeModel.instance.isSendNotif())
			{
				_guiNotificationAggregator.notificationsForType(NotificationType.ShipUpgrade,
					new List<string> {"shipUpgrade"});
			}
		}

		private void onNewMessages(object o)
		{
			var rooms = o as List<string>;
			changeChatNotificationItems(rooms);
		}

		private void removeChatNotification(object o)
		{
			var roomId = o as string;

			_chatModel.remoteChatStorage.deleteViewesRooms(roomId);
			
			// "division" also removes every Chat entry whose id contains "division".
			if (roomId == "division")
			{
				var allRooms = _guiNotificationAggregator.notificationsForType(NotificationType.Chat);
				if (allRooms.Any())
				{
					var divisions = new List<string>();
					divisions.AddRange(allRooms.Where(x => x.Contains("division")));
					foreach (var division in divisions)
					{
						_guiNotificationAggregator.removeNotification(NotificationType.Chat, division);
					}
				}
			}
			
			_guiNotificationAggregator.removeNotification(NotificationType.Chat, roomId);
		}

		private void seenChatNotification(object o)
		{
			var roomId = o as string;

			// Stores the position recorded for this room at start as viewed. Rooms without such a
			// position only lose their notification.
			if (ChatHelper.lastSeenMessages.ContainsKey(roomId))
			{
				var messageId = ChatHelper.lastSeenMessages[roomId];
				_chatModel.remoteChatStorage.updateViewedRooms(roomId, messageId.chunk, messageId.chunk_ident);
			}
			
			_guiNotificationAggregator.removeNotification(NotificationType.Chat, roomId);
		}
		
		
		private void onPrivateMessageSend(object obj)
		{
			// Queues one private-message item per id.
			var ids = obj as List<long>;
			foreach (var id in ids)
			{
				var notifData = new NotificationQueueItemData
				{
					type = NotificationQueueItemData.Type.PrivateMessage,
					id = id.ToString()
				};
				_guiNotificationAggregator.enqueue(notifData);
			}
		}
	}
}
