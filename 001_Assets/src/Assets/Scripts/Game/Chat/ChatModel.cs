/*
 * Keeps the player's chat rooms in the GOChat dictionary, updates them by merging the diffs that
 * arrive under the tracked rooms path, and sends every outgoing chat action (send, history,
 * report, ban, pin, private rooms) as a server message. Each incoming diff goes through
 * onRoomsChanged, which reads which rooms and fields changed before merging, then drops
 * subscribers of removed rooms, hands new messages to room subscribers and GUI notifications, and
 * raises onRoomsUpdate and onPinnedMsg. Raw server dictionaries become Message objects in
 * toMessages; fillMessage derives dates, message kind and the ban and report flags from the room
 * and from the locally saved RemoteChatStorage. Room listeners are per-room multicast delegates
 * that share one callback for live messages and for history chunks returned to getHistory.
 * Connection events of the server are filtered to the chat server and raised again; the
 * constructor attaches all handlers and Dispose detaches the same ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.GameObjects.Chat;
using Data.Server.Chat;
using GameGUI.Windows.Chat;
using Server;

namespace Game.Chat
{
    /// <summary>
    /// Модель чата: комнаты игрока на чат-сервере (users.uid.rooms соединения Chat, GOChat),
    /// история по чанкам, отправка сообщений, жалобы, баны, закреп, приватные комнаты.
    /// Новые сообщения приходят добавлением rooms.id."+message" и раздаются подписчикам комнаты (index 1),
    /// чанк истории - ответом на get_history в rooms.id.history (index -1).
    /// </summary>
    public class ChatModel : ServerModel, IChatModel
    {
        private const string LogTag = "ChatModel";
        private const string StorageFileName = "chat_storage.json";
        private const string RoomsPath = "rooms";
        /// <summary>
        /// Field names inside one room's diff or state; RequestPrefix is matched against the start
        /// of a message text and ServiceType against the message's type field in fillMessage.
        /// </summary>
        private const string MessageField = "message";
        private const string HistoryField = "history";
        private const string PinnedField = "pinned";
        private const string RequestPrefix = "request_id";
        private const string ServiceType = "service";

        /// <summary>
        /// Third argument given to room subscribers, so one listener can tell freshly arrived
        /// messages (1) from an older history chunk (-1).
        /// </summary>
        private const int NewMessagesIndex = 1;
        private const int HistoryIndex = -1;

        private readonly IEventDispatcher _eventDispatcher;
        private readonly IServerTime _serverTime;
        private readonly LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();

        /// <summary>
        /// Starts as an empty dictionary rather than null, so lookups and
        /// MergeObject.mergeDictionary work before the first diff; keys are room ids.
        /// </summary>
        private readonly GOChat _chat = new GOChat { rooms = new Dictionary<string, ChatRoom>() };
        /// <summary>
        /// One combined delegate per room id; subscribe adds to it, remove takes from it and drops
        /// the key once nothing is left.
        /// </summary>
        private readonly Dictionary<string, Action<string, List<Message>, int>> _subscribers = new Dictionary<string, Action<string, List<Message>, int>>();
        /// <summary>
        /// Filled lazily by the remoteChatStorage getter.
        /// </summary>
        private RemoteChatStorage _remoteChatStorage;

        public ChatModel(ILog log, IServer server, IEventDispatcher eventDispatcher, IServerTime serverTime)
            : base(log, server, true)
        {
            _eventDispatcher = eventDispatcher;
            _serverTime = serverTime;

            _server.onConnected += onServerConnected;
            _server.onConnectionClose += onServerConnectionClose;
            // Diffs under the rooms path of the player state go to onRoomsChanged; Dispose cancels
            // the same path and handler pair.
            stateChangeTrack(RoomsPath, onRoomsChanged);
        }

        public override void Dispose()
        {
            _server.onConnected -= onServerConnected;
            _server.onConnectionClose -= onServerConnectionClose;
            stateChangeTrackCancel(RoomsPath, onRoomsChanged);
            base.Dispose();
        }

        public event Action<string> onReceiveEmptyHistory;
        public event Action<List<string>> onRoomsUpdate;
        public event Action onPinnedMsg;
        public event Action onChatConnectionClose;
        public event Action onChatConnected;

        public bool isActive
        {
            get { return _server.isServerActive(ServerType.Chat); }
        }

        public GOChat chat
        {
            get { return _chat; }
        }

        public RemoteChatStorage remoteChatStorage
        {
            get
            {
                // The file is read through the game model once, on first access; if nothing is
                // loaded a new empty storage is used, and changes reach disk only through
                // saveStorage.
                if (_remoteChatStorage == null)
                {
                    _remoteChatStorage = _gameModel.instance.localLoad<RemoteChatStorage>(StorageFileName) ?? new RemoteChatStorage();
                }
                return _remoteChatStorage;
            }
            // Replaces the cached instance; the next saveStorage writes this one.
            set { _remoteChatStorage = value; }
        }

        public void saveStorage()
        {
            _gameModel.instance.localSave(remoteChatStorage, StorageFileName);
        }

        public int lastChunk(string room_id)
        {
            ChatRoom room;
            // An unknown room id gives chunk 0.
            return _chat.rooms.TryGetValue(room_id, out room) ? room.last_history_chunk : 0;
        }

        // Комнаты по порядку: клан, регион, дивизион, общие, приватные - по времени создания
        public List<string> getChatRooms()
        {
            // Rank comes from roomOrder, and rooms of equal rank are ordered by created_at, oldest
            // first; only the ids are returned.
            return _chat.rooms
                .OrderBy(room => roomOrder(room.Value.type))
                .ThenBy(room => room.Value.created_at)
                .Select(room => room.Key)
                .ToList();
        }

        public bool isAnyRooms()
        {
            return _chat.rooms.Count > 0;
        }

        public RoomInfo getRoomInfoByKey(string id)
        {
            ChatRoom room;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            if (id == null || !_chat.rooms.TryGetValue(id, out room))
            {
                return null;
            }

            BanInfo ban = null;
            if (room.bans != null)
            {
                // The local player's own ban entry in this room, found by their user id; stays
                // null when there is none.
                room.bans.TryGetValue(_server.userId, out ban);
            }

            string friendId = null;
            if (room.type == RoomType.@private && room.members != null)
            {
                // In a private room the friend is the first member whose id differs from the local
                // user's; null if no other member is listed.
                friendId = room.members.FirstOrDefault(member => member != _server.userId);
            }

            // isFriendLock is true when the friend has a ban entry here; orderInd recomputes the
            // sorted list on every call and always finds the id, since the room was found above.
            return new RoomInfo
            {
                id = id,
                type = room.type,
                friendId = friendId,
                isIgnore = remoteChatStorage.isRoomOnMute(id),
                isFriendLock = friendId != null && room.bans != null && room.bans.ContainsKey(friendId),
                banInfo = ban,
                orderInd = getChatRooms().IndexOf(id)
            };
        }

        public RoomInfo getRoomInfoByUserID(int id)
        {
            // Members are stored as strings, so the number is turned into text before the search;
            // the first private room containing that user is returned.
            string userId = id.ToString();
            foreach (var room in _chat.rooms)
            {
                if (room.Value.type == RoomType.@private && room.Value.members != null && room.Value.members.Contains(userId))
                {
                    return getRoomInfoByKey(room.Key);
                }
            }
            return null;
        }

        // Запросы карт героев в клановой комнате
        public List<Message> getClanRequests()
        {
            var result = new List<Message>();
            foreach (var room in _chat.rooms)
            {
                if (room.Value.type != RoomType.clan)
                {
                    continue;
                }
                if (room.Value.message != null)
                {
                    foreach (var message in room.Value.message)
                    {
                        // room_id on the stored message objects is overwritten with the room key,
                        // so fillMessage finds this room for type, bans and report state.
                        message.room_id = room.Key;
                        fillMessage(message, room.Value);
                    }
                    result.AddRange(room.Value.message.Where(m => m.messageType == MessageType.request));
                }
                // History entries are still raw dictionaries and are converted with the room key.
                result.AddRange(toMessages(room.Value.history, room.Key).Where(m => m.messageType == MessageType.request));
            }
            // Keeps the first message for each requestId; within a room the message list is added
            // before history, so a request found in both comes from the message list.
            return result.GroupBy(m => m.requestId).Select(g => g.First()).ToList();
        }

        public void createPrivateRoom(string userId)
        {
            _server.sendMessage(new SMCreatePrivateRoom(userId));
        }

        public void leavePrivateRoom(string roomId)
        {
            _server.sendMessage(new SMLeavePrivateRoom(roomId));
        }

        public void sendMessage(string room_id, string message)
        {
            _server.sendMessage(new SMSendMessage(room_id, message));
        }

        public void getHistory(string room_id, int chunk_id)
        {
            // The room id captured here is needed in onHistory, which reads the chunk from the
            // answer by a path built from it.
            _server.sendMessage(new SMGetHistory(room_id, chunk_id), answer => onHistory(room_id, answer));
        }

        public void reportMesage(string roomId, int chunk, int chunk_ident)
        {
            // The report is recorded in local storage before the request goes out; fillMessage
            // later checks the same storage through isMyReport when setting canReport.
            remoteChatStorage.addMyReport(roomId, chunk, chunk_ident);
            _server.sendMessage(new SMReportMessage(roomId, chunk, chunk_ident));
        }

        // Бан собеседника приватной комнаты
        public void banUser(string roomId, int duration)
        {
            // Only private rooms get a friendId from getRoomInfoByKey, so shared or unknown rooms
            // do nothing; the friend id text is parsed to int for the request.
            var room = getRoomInfoByKey(roomId);
            if (room == null || room.friendId == null)
            {
                return;
            }
            _server.sendMessage(new SMBanUser(roomId, int.Parse(room.friendId), duration));
        }

        public void unbanUser(string roomId)
        {
            var room = getRoomInfoByKey(roomId);
            if (room == null || room.friendId == null)
            {
                return;
            }
            _server.sendMessage(new SMUnbanUserWithRoomID(roomId, int.Parse(room.friendId)));
        }

        public void unbanUserById(int userId)
        {
            _server.sendMessage(new SMUnbanUser(userId));
        }

        // Жалоб в сутки не больше limit_order из настроек чата; счётчик сбрасывается с новыми сутками
        public bool checkReportRights()
        {
            var storage = remoteChatStorage;
            // Both Unix-second timestamps are compared as UTC calendar days: a last report at
            // 23:59 UTC and a check at 00:01 UTC the next day resets the count, while two times on
            // the same UTC day do not.
            var lastReportDay = DateTimeOffset.FromUnixTimeSeconds(storage.lastReportDate).UtcDateTime.Date;
            var today = DateTimeOffset.FromUnixTimeSeconds(_serverTime.nowTimestamp).UtcDateTime.Date;
            if (lastReportDay < today)
            {
                // Changes the cached storage only; it is written out by saveStorage.
                storage.reportCount = 0;
            }
            // Example: with limit_order 3 the check passes at counts 0, 1 and 2 and fails at 3.
            return storage.reportCount < ChatHelper.chatData.limit_order;
        }

        public void deleteUnknownRoom(string room_id)
        {
            // The notification removal and the rooms update fire only when the id was actually
            // present.
            if (_chat.rooms.Remove(room_id))
            {
                _eventDispatcher.executeEvent("delete_message_notif_gui", room_id);
                fireRoomsUpdate();
            }
        }

        public void cleareRooms()
        {
            // Subscribers are cleared along with the rooms, and listeners then receive an empty
            // list.
            _chat.rooms.Clear();
            _subscribers.Clear();
            fireRoomsUpdate();
        }

        public void pinnedMsg(int chunk, int chunk_id)
        {
            _server.sendMessage(new SMPinMessage(chunk, chunk_id));
        }

        public void unpinnedMsg()
        {
            _server.sendMessage(new SMUnpinMessage());
        }

        public string getPinnedMsg(string room_id)
        {
            ChatRoom room;
            if (room_id == null || !_chat.rooms.TryGetValue(room_id, out room) || room.pinned == null)
            {
                return null;
            }
            return room.pinned.message;
        }

        public List<Message> convertHistory(List<object> historyObj)
        {
            // No room id is forced, so each message keeps its own room_id and finds its room
            // through it.
            return toMessages(historyObj, null);
        }

        public void subscribe(string room_id, Action<string, List<Message>, int> onMessages)
        {
            Action<string, List<Message>, int> current;
            // For a new room current stays null, and null plus a delegate is just that delegate;
            // adding the same handler twice makes it run twice.
            _subscribers.TryGetValue(room_id, out current);
            _subscribers[room_id] = current + onMessages;
        }

        public void remove(string room_id, Action<string, List<Message>, int> onMessages)
        {
            Action<string, List<Message>, int> current;
            if (room_id == null || !_subscribers.TryGetValue(room_id, out current))
            {
                return;
            }
            // Delegate subtraction removes the last matching occurrence; a null result means no
            // handlers remain, so the key is dropped.
            current -= onMessages;
            if (current == null)
            {
                _subscribers.Remove(room_id);
            }
            else
            {
                _subscribers[room_id] = current;
            }
        }

        // Изменение комнат игрока на чат-сервере
        private void onRoomsChanged(string command, Dictionary<string, object> rooms)
        {
            bool roomsChanged = false;
            bool pinnedChanged = false;
            var newMessages = new Dictionary<string, List<object>>();

            foreach (var item in rooms)
            {
                // Diff keys may carry a merge command; getFieldName gives the bare room id. A key
                // for which hasCommandInName is true, or an id not yet in the dictionary, marks
                // the room list as changed.
                string roomId = MergeObject.getFieldName(item.Key);
                if (MergeObject.hasCommandInName(item.Key) || !_chat.rooms.ContainsKey(roomId))
                {
                    roomsChanged = true;
                }

                var roomDiff = item.Value as Dictionary<string, object>;
                if (roomDiff == null)
                {
                    continue;
                }
                foreach (var field in roomDiff)
                {
                    string fieldName = MergeObject.getFieldName(field.Key);
                    // Only an Add command on the message field counts as new messages; a single
                    // value is wrapped into a one-item list, and a later message key in the same
                    // room replaces an earlier one here.
                    if (fieldName == MessageField && MergeObject.getMergeCommand(field.Key) == MergeObject.MergeCommand.Add)
                    {
                        newMessages[roomId] = field.Value as List<object> ?? new List<object> { field.Value };
                    }
                    else if (fieldName == PinnedField)
                    {
                        // Any change to the pinned field counts, whatever its command.
                        pinnedChanged = true;
                    }
                }
            }

            // Removed room ids are read from the diff keys before the merge.
            var removed = rooms.Keys.Where(key => MergeObject.getMergeCommand(key) == MergeObject.MergeCommand.Remove)
                .Select(MergeObject.getFieldName).ToList();

            // Merging before delivery lets deliverNewMessages and toMessages see rooms added by
            // this same diff, with their type and bans.
            MergeObject.mergeDictionary(_chat.rooms, rooms);

            foreach (var roomId in removed)
            {
                // Subscribers of removed rooms are dropped and the GUI is told to clear their
                // notifications.
                _subscribers.Remove(roomId);
                _eventDispatcher.executeEvent("delete_message_notif_gui", roomId);
            }

            if (newMessages.Count > 0)
            {
                // New messages are delivered before the rooms update and the pinned event are
                // raised.
                deliverNewMessages(newMessages);
            }

            if (roomsChanged)
            {
                fireRoomsUpdate();
            }

            if (pinnedChanged && onPinnedMsg != null)
            {
                onPinnedMsg();
            }
        }

        private void deliverNewMessages(Dictionary<string, List<object>> newMessages)
        {
            var roomsWithNew = new List<string>();
            var privateSenders = new List<long>();

            foreach (var item in newMessages)
            {
                ChatRoom room;
                // A room missing from the dictionary after the merge is skipped and its messages
                // are not delivered.
                if (!_chat.rooms.TryGetValue(item.Key, out room))
                {
                    continue;
                }

                var messages = toMessages(item.Value, item.Key);
                // Messages written by the local player don't trigger notifications; the numeric
                // user_id is compared as text with the server's user id.
                var fromOthers = messages.Where(m => m.user_id.ToString() != _server.userId).ToList();
                if (fromOthers.Count > 0)
                {
                    roomsWithNew.Add(item.Key);
                    if (room.type == RoomType.@private)
                    {
                        // Distinct senders are taken per room, so one sender writing in two
                        // private rooms appears twice in the queue.
                        privateSenders.AddRange(fromOthers.Select(m => m.user_id).Distinct());
                    }
                }

                Action<string, List<Message>, int> subscriber;
                // Subscribers receive every new message of the room, the player's own included.
                if (_subscribers.TryGetValue(item.Key, out subscriber))
                {
                    subscriber(item.Key, messages, NewMessagesIndex);
                }
            }

            if (roomsWithNew.Count > 0)
            {
                _eventDispatcher.executeEvent("new_message_notif_gui", roomsWithNew);
            }
            if (privateSenders.Count > 0)
            {
                _eventDispatcher.executeEvent("new_message_notif_queue", privateSenders);
            }
        }

        // Ответ на get_history: чанк лежит в rooms.id.history состояния игрока
        private void onHistory(string roomId, ServerAnswer answer)
        {
            // On error nothing reaches subscribers and onReceiveEmptyHistory is not raised; only a
            // log entry is written.
            if (answer.error)
            {
                _log.LogError(LogTag, "get_history failed: " + answer.errorType);
                return;
            }

            // The chunk arrives as a state change inside the answer's events; they are merged into
            // one user object and the list is read at rooms.<roomId>.history, e.g.
            // rooms.abc.history for room abc.
            var user = ServerMessageUtility.getUserMergedFromEvents(answer.eventList);
            var history = user.firstByPath<List<object>>(RoomsPath + "." + roomId + "." + HistoryField);

            var messages = toMessages(history, roomId);
            // A missing or empty chunk raises onReceiveEmptyHistory instead of calling
            // subscribers.
            if (messages.Count == 0)
            {
                if (onReceiveEmptyHistory != null)
                {
                    onReceiveEmptyHistory(roomId);
                }
                return;
            }

            Action<string, List<Message>, int> subscriber;
            if (_subscribers.TryGetValue(roomId, out subscriber))
            {
                subscriber(roomId, messages, HistoryIndex);
            }
        }

        // Сообщения из серверных словарей; roomId - комната, если сообщения его не несут
        private List<Message> toMessages(List<object> list, string roomId)
        {
            var result = new List<Message>();
            // A null list gives an empty result; entries that are not dictionaries are skipped
            // below.
            if (list == null)
            {
                return result;
            }

            foreach (var item in list)
            {
                var data = item as Dictionary<string, object>;
                if (data == null)
                {
                    continue;
                }
                var message = data.asObject<Message>();
                // asObject maps the dictionary onto a Message; a given roomId overrides the
                // message's own, otherwise its own room_id stays.
                message.room_id = roomId ?? message.room_id;

                ChatRoom room = null;
                if (message.room_id != null)
                {
                    // The room supplies type and bans; it stays null for an unknown or absent room
                    // id, and fillMessage handles that.
                    _chat.rooms.TryGetValue(message.room_id, out room);
                }
                fillMessage(message, room);
                result.Add(message);
            }
            return result;
        }

        // Поля сообщения, которые клиент вычисляет из серверных
        private void fillMessage(Message message, ChatRoom room)
        {
            // date is Unix seconds: serverDateTime is UTC, dateTime is device-local, and
            // shortMonthTime shows day, abbreviated month, hours and minutes in the current
            // culture.
            message.serverDateTime = DateTimeOffset.FromUnixTimeSeconds(message.date).UtcDateTime;
            message.dateTime = message.serverDateTime.ToLocalTime();
            message.shortMonthTime = message.dateTime.ToString("dd MMM HH:mm");
            message.roomType = room != null ? room.type : RoomType.none;

            // A text starting with the request prefix is a card request even if its type is
            // service; service texts are resolved through ChatHelper.
            if (message.message != null && message.message.StartsWith(RequestPrefix))
            {
                message.messageType = MessageType.request;
            }
            else if (message.type == ServiceType)
            {
                message.messageType = MessageType.service;
                message.serviceMessage = ChatHelper.getServiceMessage(message.message);
            }
            else
            {
                message.messageType = MessageType.message;
            }

            string userId = message.user_id.ToString();
            // The writer counts as banned when the room's bans contain their id as text.
            message.isWriterBanned = room != null && room.bans != null && room.bans.ContainsKey(userId);
            // canReport is false for the player's own messages and for ones already in local
            // reports; without a room id only the author check applies.
            message.canReport = userId != _server.userId
                && (message.room_id == null || !remoteChatStorage.isMyReport(message.room_id, message.chunk, message.chunk_ident));
        }

        private void fireRoomsUpdate()
        {
            if (onRoomsUpdate != null)
            {
                onRoomsUpdate(getChatRooms());
            }
        }

        private static int roomOrder(RoomType type)
        {
            // Types not listed here, private included, share rank 5 and are then ordered by
            // created_at in getChatRooms.
            switch (type)
            {
                case RoomType.clan: return 0;
                case RoomType.region: return 1;
                case RoomType.division: return 2;
                case RoomType.@global: return 3;
                case RoomType.noob: return 4;
                default: return 5;
            }
        }

        private void onServerConnected(ServerType type)
        {
            // The server raises connection events for every server type; only the chat one is
            // passed on.
            if (type != ServerType.Chat)
            {
                return;
            }
            if (onChatConnected != null)
            {
                onChatConnected();
            }
        }

        private void onServerConnectionClose(ServerType type)
        {
            // As with connect, only closing of the chat connection is passed on.
            if (type != ServerType.Chat)
            {
                return;
            }
            if (onChatConnectionClose != null)
            {
                onChatConnectionClose();
            }
        }
    }
}
