/*
 * Connects the chat window to the chat model, the hero request model and the event dispatcher.
 * showChat opens the window and wires the window, model and dispatcher events, and chatShutdown
 * detaches handlers, saves viewed state and raises onViewClosed. A room change from the window
 * goes through getHistoryChunk, which moves the message subscription to the new room. It then
 * pages history backwards from the model's last chunk, with progress tracked per room in
 * _loadingStatuses. Received messages are sorted newest first and passed to the window together
 * with the position of the last seen message. Most user actions go to the model and then emit a
 * chat_flow stat event through sendStatMessage.
 */
using System.Collections.Generic;
using System;
using Game;
using Core;
using Game.Stat;
using GameGUI.Windows.Chat;
using Data.GameObjects.Clan;
using Data.GameObjects.Chat;
using Game.Chat;
using GameGUI.Windows.Clan;
using Server;
using System.Linq;

namespace GameGUI.Chat
{
	public class ChatPresenter
	{
		private const string LogTag = "ChatPresenter";

		private readonly ILog _log;
		private readonly IChatModel _chatModel;
		private readonly IGUIManager _guiManager;
		private readonly IRequestHeroModel _requestModel;
		private readonly IEventDispatcher _eventDispatcher;
		private readonly IServerTime _serverTime;

		/// <summary>
		/// Each name is written with ToString as the reason field of the stat event, so renaming a
		/// member changes the reported value.
		/// </summary>
		private enum ChatStatReasone
		{
			message_send,
			message_report,
			channel_mute,
			channel_unmute,
			user_block,
			user_unblock,
			channel_enter,
			channel_leave
		}

		private ChatWindow _chatWindow;
		/// <summary>
		/// Per-room paging state keyed by room id. It is null until showChat creates it, and
		/// getHistoryChunk returns early while it is null.
		/// </summary>
		private Dictionary<string, LoadingStatus> _loadingStatuses;
		private string _currentRoomId;
		private string _privateRoomUserId;

		/// <summary>
		/// Type of the selected room. Request handlers act only when it is clan, and
		/// sendStatMessage reports it as the channel field.
		/// </summary>
		private RoomType _currentRoomType = RoomType.none;

		/// <summary>
		/// Set on reconnect, passed to setAvailableRooms once, then cleared.
		/// </summary>
		private bool _fromReboot;
		private bool _historyLoad;

		private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

		/// <summary>
		/// Index of the last left room in the model's room list, or -1 for none. It is used to pick
		/// a replacement when the stored last channel disappears.
		/// </summary>
		private int _lastIndex = -1;


		public ChatPresenter(ILog log, IChatModel chatModel, IGUIManager guiManager, IRequestHeroModel requestModel, IEventDispatcher eventDispatcher, IServerTime serverTime)
		{
			_log = log;
			_chatModel = chatModel;
			_guiManager = guiManager;
			_requestModel = requestModel;
			_eventDispatcher = eventDispatcher;
			_serverTime = serverTime;
		}

		public event Action<ChatPresenter> onViewClosed;

		/// <summary>
		/// Remembers the target user so updAvailableRoomsMenu can select that private room once it
		/// is listed. If a resolvable room with that friend already exists, the chat opens at once;
		/// otherwise the model is asked to create one.
		/// </summary>
		public void showPrivateRoom(string userId)
		{
			_privateRoomUserId = userId;

			var chatRooms = _chatModel.getChatRooms();

			if (chatRooms.Select(roomId => _chatModel.getRoomInfoByKey(roomId)).Any((room) => room != null && room.friendId == userId))
			{
				showChat();
				return;
			}

			_chatModel.createPrivateRoom(userId);
			// The handler unsubscribes itself, so only the first rooms update after creation opens
			// the chat.
			_chatModel.onRoomsUpdate += privateRoomCreated;
		}

		void privateRoomCreated(List<string> rooms)
		{
			_chatModel.onRoomsUpdate -= privateRoomCreated;
			showChat();

			// channel_enter always takes the private branch in sendStatMessage, which reads the
			// friend of _currentRoomId.
			sendStatMessage(_currentRoomId, ChatStatReasone.channel_enter);
		}

		public void showChat()
		{
			_chatWindow = _guiManager.loadWindow<ChatWindow>();
			_chatWindow.init(isMyReport);
			_chatWindow.show();

			activateChatView();

			// The map is recreated on every open, then updRoomHistoryStatus fills it for every
			// known room and builds the room menu.
			_loadingStatuses = new Dictionary<string, LoadingStatus>();

			updRoomHistoryStatus(_chatModel.getChatRooms());
		}

		void activateChatView()
		{
			_chatModel.onRoomsUpdate += updRoomHistoryStatus;
			_chatModel.onReceiveEmptyHistory += receiveEmptyHistory;
			_chatModel.onPinnedMsg += changePinnedMsg;
			_chatModel.onChatConnectionClose += serverConnectionClosed;
			_chatModel.onChatConnected += serverConnected;
			_chatWindow.onRequestsTabShow += getClanRequests;
			_chatWindow.onChannelChange += getHistoryChunk;
			_chatWindow.onLeaveChannel += leaveChannel;
			_chatWindow.onMuteChannel += muteChannel;
			_chatWindow.onMutePlayer += mutePlayer;
			_chatWindow.onUnMutePlayer += unMutePlayer;
            _chatWindow.onMessagesStartReached += getChunkByUser;
            _chatWindow.onSendMessage += sendMessage;
			_chatWindow.onDisableChat += chatShutdown;
			_chatWindow.onRequestClick += openRequestWindow;
			_chatWindow.onDonatorsClick += openDonatorsWindow;
			_chatWindow.onDonateHero += donateHero;
			_chatWindow.onPinned += pinnedMessage;
			_chatWindow.onUnpinned += unPinnedMessage;
			_chatWindow.onMessageReport += reportMessage;
			_requestModel.onCooldownCardChange += checkCooldownReqest;
			_requestModel.onRequestCardChange += updateChatRequests;
			_eventDispatcher.addEventListener("request_refresh", requestUpdated);
			_eventDispatcher.addEventListener("request_added", requestUpdated);
			_eventDispatcher.addEventListener("chat_message_upd", messageUpdated);

			// An active model shows a loading state; an inactive one shows the connection-trouble
			// view instead.
			if (_chatModel.isActive)
			{
				_chatWindow.setLoading(true, true);
			}
			else
			{
				_chatWindow.showChatTrouble(true);
			}

			// Marks the player as in chat in the global buffer; chatShutdown clears the mark with
			// an empty string.
			var localdata = TheGame.ioc.getClass<IGlobalBuffer>(false);
			localdata.setDataOfType(GlobalBufferType.IsUserInChat, "1");
		}

		void chatShutdown()
		{
			_chatWindow.onRequestsTabShow -= getClanRequests;
			_chatModel.onRoomsUpdate -= updRoomHistoryStatus;
			_chatModel.onReceiveEmptyHistory -= receiveEmptyHistory;
			_chatModel.onPinnedMsg -= changePinnedMsg;
			_chatModel.onChatConnectionClose -= serverConnectionClosed;
			_chatModel.onChatConnected -= serverConnected;
			_chatWindow.onLeaveChannel -= leaveChannel;
			_chatWindow.onMuteChannel -= muteChannel;
			_chatWindow.onMutePlayer -= mutePlayer;
			_chatWindow.onUnMutePlayer -= unMutePlayer;
			_chatModel.remove(_currentRoomId, chatMessagesReceived);
			_chatWindow.onSendMessage -= sendMessage;
			_chatWindow.onChannelChange -= getHistoryChunk;
            _chatWindow.onMessagesStartReached -= getChunkByUser;
			_chatWindow.onDisableChat -= chatShutdown;
			_chatWindow.onMessageReport -= reportMessage;
			_chatWindow.onPinned -= pinnedMessage;
			_chatWindow.onUnpinned -= unPinnedMessage;
			_requestModel.onCooldownCardChange -= checkCooldownReqest;
			_requestModel.onRequestCardChange -= updateChatRequests;

			var localdata = TheGame.ioc.getClass<IGlobalBuffer>(false);
			localdata.setDataOfType(GlobalBufferType.IsUserInChat, string.Empty);

			// Last seen positions are written to remote storage before it is saved, so they
			// persist past this view.
			_chatModel.remoteChatStorage.updateViewed(ChatHelper.lastSeenMessages);
			_chatModel.saveStorage();
			_eventDispatcher.removeEventListener("request_refresh", requestUpdated);
			_eventDispatcher.removeEventListener("request_added", requestUpdated);
			_eventDispatcher.removeEventListener("chat_message_upd", messageUpdated);

			onViewClosed?.Invoke(this);
		}

		void getClanRequests()
		{
			var messages = _chatModel.getClanRequests();
			_chatWindow.setRequestsMessage(messages);
		}

		/// <summary>
		/// The local report count rises before the rights check, so a report that reaches the limit
		/// updates the window immediately. The report time is taken from server time, and
		/// chunk_indent is sent as the stat target id.
		/// </summary>
		void reportMessage(int chunk, int chunk_indent)
		{
			_chatModel.reportMesage(_currentRoomId, chunk, chunk_indent);
			++_chatModel.remoteChatStorage.reportCount;//for instant reaction after first report
			if (!_chatModel.checkReportRights())
			{
				_chatWindow.updateReportMessage();
			}

			_chatModel.remoteChatStorage.lastReportDate = _serverTime.nowTimestamp;

			sendStatMessage(_currentRoomId, ChatPresenter.ChatStatReasone.message_report, target_id: chunk_indent);
		}

		/// <summary>
		/// An empty room list while the model is active closes the window. Otherwise each listed
		/// room gets a fresh LoadingStatus, which resets its paging even if it already had one, and
		/// the menu is rebuilt. Entries for unlisted rooms stay as they are.
		/// </summary>
		void updRoomHistoryStatus(List<string> roomsIdList)
		{
			if (roomsIdList.Count == 0 && _chatModel.isActive)
			{
				_chatWindow.close();

				return;
			}
			foreach (var roomId in roomsIdList)
			{
				if (_loadingStatuses.ContainsKey(roomId))
				{
					_loadingStatuses[roomId] = new LoadingStatus();
				}
				else
				{
					_loadingStatuses.Add(roomId, new LoadingStatus());
				}
			}

            updAvailableRoomsMenu();
		}

		void leaveChannel(string roomId)
		{
			// The index is taken before leaving, so after the room vanishes the menu can select
			// whichever room now sits at that position.
			_lastIndex = _chatModel.getChatRooms().IndexOf(roomId);
			_chatModel.leavePrivateRoom(roomId);

			sendStatMessage(_currentRoomId, ChatPresenter.ChatStatReasone.channel_leave);
		}

		void muteChannel(string roomId)
		{
			_chatModel.remoteChatStorage.updateMuteRooms(roomId);
			// The reason is read back after the update, so it reports the resulting mute state of
			// the room.
			var stat_event = _chatModel.remoteChatStorage.isRoomOnMute(roomId) ? ChatStatReasone.channel_mute : ChatStatReasone.channel_unmute;

			sendStatMessage(roomId, stat_event);
		}

		void mutePlayer(int duration)
		{
			_chatModel.banUser(_currentRoomId, duration);

			sendStatMessage(_currentRoomId, ChatPresenter.ChatStatReasone.user_block, block_duration: duration);
		}

		void unMutePlayer()
		{
			_chatModel.unbanUser(_currentRoomId);

			sendStatMessage(_currentRoomId, ChatPresenter.ChatStatReasone.user_unblock);
		}

		void changePinnedMsg()
		{
			var message = _chatModel.getPinnedMsg(_currentRoomId);
			_chatWindow.setPinnedMsg(message);
		}

		/// <summary>
		/// Builds the menu from the rooms the model can resolve. The selected room is the stored
		/// last channel if it is still present, else the room at _lastIndex (or the first). A
		/// pending private room target overrides both. Nothing happens without a window or with no
		/// rooms.
		/// </summary>
		void updAvailableRoomsMenu()
		{
			if (_chatWindow != null)
			{
				var roomsIdList = _chatModel.getChatRooms();
				if (roomsIdList.Count > 0)
				{
					var roomList = roomsIdList.Select(roomId => _chatModel.getRoomInfoByKey(roomId)).Where(roomInfo => roomInfo != null).ToList();

					var storage = _chatModel.remoteChatStorage;

					if (roomList.Count > 0 && roomList.All(x => x.id != _chatModel.remoteChatStorage.last_channel))
					{
						//if stored room is lost, we are going to the first room or to "lastIndex" if exist
						if (_lastIndex == -1)
						{
							storage.last_channel = roomList.First().id;
						}
						else
						{
							// Example: with three rooms, _lastIndex 3 selects the last room and
							// _lastIndex 1 selects the second.
							storage.last_channel = _lastIndex >= roomList.Count ? roomList.Last().id : roomList[_lastIndex].id;
						}
					}

					RoomInfo lastRoomInfo = roomList.FirstOrDefault(x => x.id == _chatModel.remoteChatStorage.last_channel);

					if (!string.IsNullOrEmpty(_privateRoomUserId))
					{
						var privateRoomInfo = roomList.FirstOrDefault((x) => x.friendId == _privateRoomUserId);
						if (privateRoomInfo != null)
						{
							//if exists, go there
							storage.last_channel = privateRoomInfo.id;
							_privateRoomUserId = string.Empty;
							lastRoomInfo = privateRoomInfo;
						}
					}

					// For a private room, user data for the friend is requested from the users
					// library.
					if (lastRoomInfo?.type == RoomType.@private)
					{
						TheGame.ioc.getClass<IUsersLibrary>(false).getUsers(false, true, lastRoomInfo.friendId);
					}

					_chatWindow.setAvailableRooms(roomList, storage.last_channel, _fromReboot);

					_chatModel.remoteChatStorage = storage;

					_fromReboot = false;
				}
			}
		}

		/// <summary>
		/// Handles a room switch. It moves the message subscription from the old room to the new
		/// one, records the new room as the last channel and resets its paging to start from the
		/// latest chunk. A room without a loading status is subscribed to but not loaded.
		/// </summary>
		void getHistoryChunk(string roomId, RoomType type)
		{

			if (_loadingStatuses == null)
			{
				return;
			}

			var oldRoomKey = _currentRoomId;

			if (!string.IsNullOrEmpty(oldRoomKey))
			{
				_chatModel.remove(oldRoomKey, chatMessagesReceived);
			}
			_currentRoomId = roomId;
			_currentRoomType = type;

			_historyLoad = false;

			_chatWindow.onMessagesStartReached -= getChunkByUser;
			// Removing before adding keeps exactly one handler; getPreviousHistoryChunk detaches
			// it once all history is loaded.
			_chatWindow.onMessagesStartReached += getChunkByUser;

			var storage = _chatModel.remoteChatStorage;
			storage.last_channel = _currentRoomId;

			_chatModel.subscribe(_currentRoomId, chatMessagesReceived);

			if (!_loadingStatuses.ContainsKey(_currentRoomId))
			{
				return;
			}

			if (_currentRoomType == RoomType.clan)
			{
				_chatWindow.setRequestStatus(_requestModel.avalibleRequest());

				updateChatRequestsWithInitial(true);

				checkCooldownReqest();
			}

			changePinnedMsg();

			// loadedChunk -1 makes the next call start from the model's last chunk, and passing
			// true fetches two chunks on entry.
			_loadingStatuses[_currentRoomId].historyPending = false;
			_loadingStatuses[_currentRoomId].loadedChunk = -1;

			getPreviousHistoryChunk(true);
		}

		void getChunkByUser()
		{
			getPreviousHistoryChunk(false);
		}

        /// <summary>
        /// Pages history backwards, with chunk ids counting down to 1. Example: with last chunk 5
        /// and loadSecondChunk true, chunks 5 and 4 are requested and loadedChunk ends at 4. The
        /// next scroll lowers it to 3 and requests that chunk. At 1, further calls stop and the
        /// scroll handler is removed.
        /// </summary>
        void getPreviousHistoryChunk(bool loadSecondChunk)
		{
			if (string.IsNullOrEmpty(_currentRoomId) || !_loadingStatuses.ContainsKey(_currentRoomId))
			{
				return;
			}

			var status = _loadingStatuses[_currentRoomId];

			if (status.historyPending)
			{
				_chatWindow.setLoading(false, false);
				_log.Log(LogTag, "history already loading");
				return;
			}

			if (status.loadedChunk == 1)
			{
				_chatWindow.setLoading(false, false);
				_log.Log(LogTag, "all history already loaded");
                _chatWindow.onMessagesStartReached -= getChunkByUser;
				return;
			}

			if (status.loadedChunk == -1)
			{
				status.loadedChunk = _chatModel.lastChunk(_currentRoomId);
			}
			else if (status.loadedChunk > 1)
			{
				--status.loadedChunk;
			}

			// A last chunk below 1 means the room has no valid history, so the model drops the
			// room and the menu is rebuilt.
			if (status.loadedChunk < 1)
			{
				_chatModel.deleteUnknownRoom(_currentRoomId);
				updAvailableRoomsMenu();
				_log.LogError(LogTag, "chunk id cannot be less than 1");
				return;
			}

			// historyPending blocks overlapping requests until chatMessagesReceived clears it.
			status.historyPending = true;
			_historyLoad = true;
			_chatWindow.setLoading(true, true);
			_chatModel.getHistory(_currentRoomId, status.loadedChunk);
			if (status.loadedChunk > 1 && loadSecondChunk)
			{
				status.loadedChunk = status.loadedChunk - 1;
				_chatModel.getHistory(_currentRoomId, status.loadedChunk);
			}
		}

		void sendMessage(string message)
		{
			_chatModel.sendMessage(_currentRoomId, message);

			sendStatMessage(_currentRoomId, ChatPresenter.ChatStatReasone.message_send, message_length: message.Length);
		}

		/// <summary>
		/// Works on the current room regardless of the roomId argument. It clears that room's
		/// pending flag and sorts messages newest first, by chunk and then by index within the
		/// chunk.
		/// </summary>
		void chatMessagesReceived(string roomId, List<Message> messages, int index)
		{
			if (string.IsNullOrEmpty(_currentRoomId) || !_loadingStatuses.ContainsKey(_currentRoomId))
			{
				return;
			}

			messages = messages.OrderByDescending(x => x.chunk).ThenByDescending(x => x.chunk_ident).ToList();

			_loadingStatuses[_currentRoomId].historyPending = false;

			_chatWindow.addMessages(messages, index, calculateSkipItems(messages));
		}

		/// <summary>
		/// Returns the position of the room's last seen message in the newest-first list. It
		/// returns -1 when the room has no last seen record or the message is not in the list.
		/// Example: if the last seen message is third, the result is 2.
		/// </summary>
		int calculateSkipItems(List<Message> messages)
		{
			if (!GameGUI.Windows.Chat.ChatHelper.lastSeenMessages.ContainsKey(_currentRoomId))
			{
				return -1;
			}

			var lastMessage = GameGUI.Windows.Chat.ChatHelper.lastSeenMessages[_currentRoomId];

			int count = 0;

			foreach (var message in messages)
			{
				if (message.chunk == lastMessage.chunk && message.chunk_ident == lastMessage.chunk_ident)
				{
					return count;
				}

				count++;
			}

			return -1;
		}

		/// <summary>
		/// Drops the current room subscription and rebuilds statuses and the menu for the
		/// reconnected rooms, flagging the next menu build as a reboot.
		/// </summary>
		void serverConnected()
		{
			_chatWindow.showChatTrouble(false);

			_chatModel.remove(_currentRoomId, chatMessagesReceived);

			_fromReboot = true;

			updRoomHistoryStatus(_chatModel.getChatRooms());
		}

		void serverConnectionClosed()
		{
			_chatWindow.showChatTrouble(true);

			_chatModel.remove(_currentRoomId, chatMessagesReceived);

			_chatWindow.destroyOldRooms(new List<RoomInfo>());
		}

		/// <summary>
		/// Uses the current room, not roomId. If the loaded chunk equals the model's last chunk,
		/// the newest chunk came back empty and the room is shown as empty; otherwise only the
		/// loading indicator stops.
		/// </summary>
		void receiveEmptyHistory(string roomId)
		{
            var lastPos = _loadingStatuses[_currentRoomId];
			if (lastPos.loadedChunk == _chatModel.lastChunk(_currentRoomId))
			{
				_chatWindow.showChatEmpty();
			}
			else
			{
				_chatWindow.setLoading(false, false);
			}
		}

		void openRequestWindow()
		{
			RequestHeroPresenter presenter = IoCHelper.instantiate<RequestHeroPresenter>();
			presenter.showRequestWindow();
		}

		void openDonatorsWindow(string requestId)
		{
			RequestHeroPresenter presenter = IoCHelper.instantiate<RequestHeroPresenter>();
			presenter.showDonatorWindow(requestId, false);
		}

		void donateHero(string request_id, Action<Game.Auxiliary.RecompenseHelper> onDone)
		{
			_requestModel.donateHero(request_id, onDone);
		}

		void pinnedMessage(int chunk, int chunk_ident)
		{
			_chatModel.pinnedMsg(chunk, chunk_ident);
		}

		void unPinnedMessage()
		{
			_chatModel.unpinnedMsg();
		}

		void checkCooldownReqest()
		{
			// -1 is passed to the window when the clan has no clan_hero_exp cooldown.
			var cooldwn = -1L;

            var state = _playerState.instance.state;

			if (state.clan.cooldowns.ContainsKey("clan_hero_exp"))
			{
                cooldwn = state.clan.cooldowns["clan_hero_exp"];
			}

			_chatWindow.lockBtnOnCooldown(cooldwn);
		}

		void updateChatRequests()
		{
			if (_currentRoomType == RoomType.clan)
			{
				updateChatRequestsWithInitial(false);
			}
		}

		/// <summary>
		/// Counts only open clan hero requests; isInitial is true when a clan room is entered and
		/// false for later changes.
		/// </summary>
		void updateChatRequestsWithInitial(bool isInitial)
		{
			if (_currentRoomType == RoomType.clan)
			{
				var heroRequests = _requestModel.getClanHeroRequests();

				_chatWindow.updateRequestsCount(heroRequests.FindAll((GOClanRequest request) => { return request.requestInfo.status == RequestStatus.open; }).Count, isInitial);

			}
		}

		void requestUpdated(object obj)
		{
			if (_currentRoomType == RoomType.clan)
			{
				// The dispatcher payload is cast to RequestMessage, and only while a clan room is
				// selected.
				RequestMessage request = (RequestMessage)obj;
				_chatWindow.updateRequest(request);
			}
		}

		/// <summary>
		/// Accepts a Message or a MessageAddress and forwards it only when it belongs to the
		/// current room; other payloads are ignored.
		/// </summary>
		void messageUpdated(object obj)
		{
			if (obj is Message)
			{
				Message message = (Message)obj;
				if (_currentRoomId == message.room_id)
				{
					_chatWindow.updateMessage(message);

				}
			}
			else if (obj is MessageAddress)
			{
				MessageAddress messageAddress = (MessageAddress)obj;
				if (_currentRoomId == messageAddress.room_id)
				{
					_chatWindow.updateMessage(messageAddress);

				}
			}
		}

		bool isMyReport(string roomID, int chunk, int chunk_ident)
		{
			return _chatModel.remoteChatStorage.isMyReport(roomID, chunk, chunk_ident);
		}

		/// <summary>
		/// Builds a chat_flow event from the reason and the current room type, then adds room
		/// fields and reason fields. For a region room, the text after the first colon becomes
		/// region_id, so "abc:12" sends "12"; an id without a colon is sent whole.
		/// </summary>
		void sendStatMessage(string roomId, ChatStatReasone reasone, int message_length = 0, int target_id = 0, int block_duration = 0)
		{
			var data = new StatEvent(StatEventType.chat_flow, new List<EventField>());

			data.customFields.Add(new EventField("reason", EventFieldType.td, reasone.ToString()));

			data.customFields.Add(new EventField("channel", EventFieldType.td16, _currentRoomType.ToString()));
			switch (reasone == ChatStatReasone.channel_enter ? RoomType.@private : _currentRoomType)
			{
				case RoomType.region:
					data.customFields.Add(new EventField("region_id", EventFieldType.s, _currentRoomId.Contains(":")
						? _currentRoomId.Substring(_currentRoomId.IndexOf(':') + 1)
						: _currentRoomId));
					break;
				case RoomType.@private:
					var room = _chatModel.getRoomInfoByKey(_currentRoomId);

					data.customFields.Add(new EventField("target_id", EventFieldType.s, room.friendId));
					break;
			}

			switch (reasone)
			{
				case ChatStatReasone.message_send:
					data.customFields.Add(new EventField("message_length", EventFieldType.ui32, message_length));
					break;
				case ChatStatReasone.message_report:
					data.customFields.Add(new EventField("target_id", EventFieldType.ui32, target_id));
					break;
				case ChatStatReasone.user_block:
					data.customFields.Add(new EventField("block_duration", EventFieldType.ui32, block_duration));
					break;
				default:
					break;
			}

			var statClass = TheGame.ioc.getClass<IStat>(false);
			// The event is sent with an array holding one default-valued field group.
			statClass.sendEvent(data, new StatFieldsName.FieldGroups[1]);
		}
	}

}
