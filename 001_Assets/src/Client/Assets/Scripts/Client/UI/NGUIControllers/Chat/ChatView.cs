using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects.Chat;
using Game;
using Game.Auxiliary;
using Game.Chat;
using Platform;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameGUI.Windows.Chat
{
    public class ChatView : MonoBehaviour, ICarouselFactory<Message>
    {
        public CarouselChatScroller _scrollRect;
        public ChatMessage _chatMessage;
        public bool inScrolling = false;
        public System.Action onDataEnd;
        public System.Action<string, System.Action<RecompenseHelper>> onDonateHero;
        public System.Action<string> onShowInfo;
        public System.Action<int, int> onMessageReport;
        public System.Action<int, int> onPinned;

        public RoomType currentRoom;

        private System.Func<string, int, int, bool> _getIsMyReportFunc;
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        private List<ChatMessage> _messages = new List<ChatMessage>();
        private List<Message> _data = new List<Message>();
        private Message _lastData;
        private ChatCarousel<Message> _carousel;
        private int _lastMessageChunkContext = -1;
        private int _lastMessageChunkIdentContext = -1;
        private string _lastRoomId = string.Empty;
        private const int MaxSmallItems = 6;

        public void Awake()
        {
            if (_chatMessage.gameObject.activeSelf)
            {
                Debug.LogError("Alarm! Chat message prefub is active! Carousel don't work!");
            }
        }

        public void OnDestroy()
        {
            for (int i = _messages.Count - 1; i >= 0; --i)
            {
                if (_messages[i].gameObject != null)
                {
#if UNITY_EDITOR
                    DestroyImmediate(_messages[i].gameObject);
#else
                    UnityEngine.Object.Destroy(_messages[i].gameObject);
#endif
                }
            }

            if (_carousel != null)
            {
                _carousel.Clear();
            }
            _messages.Clear();
            _data.Clear();
        }

        public void init(System.Func<string, int, int, bool> getIsMyReportFunc)
        {
            _getIsMyReportFunc = getIsMyReportFunc;
        }

        public ICarouselItem<Message> Create(RectTransform parent)
        {
            var item = _chatMessage.gameObject.InstantiateInParent<ChatMessage>(parent, false);
            item.SetEnvironment(_playerState.instance.playerId, currentRoom, onShowInfo, onDonateHero, onMessageReport, activateContext, updateSeenMessage, onPinned, isMyReport, _scrollRect.RectTransform());
            _messages.Add(item);
            return item;
        }

        public void SetupPoolItem(List<Message> messages, ChatType chatType, string roomId, bool afterHistoryLoad = false)
        {
            if (messages == null || _lastRoomId != roomId || chatType == ChatType.Request)
            {
                _data.Clear();
            }

            _lastRoomId = roomId;

            if (messages != null && afterHistoryLoad && _data != null)
            {
                var firstItem = messages.FirstOrDefault();
                var lastItem = _data.LastOrDefault();

                if (firstItem != null && lastItem != null && firstItem.chunk == lastItem.chunk)
                    return;
            }

            if (messages != null)
            {
                _data.AddRange(messages);
            }

            if (afterHistoryLoad)
            {
                _carousel.UpdateDataHistory(_data);
                return;
            }

            _data = _data.OrderByDescending(x => x.chunk).ThenByDescending(x => x.chunk_ident).ToList();
            InitItems(_data, true, true);
        }

        public void InsertItems(List<Message> messages)
        {
            foreach (var message in messages)
            {
                _carousel.InsertNewMessage(message);
            }
        }

        public void ResetScroller(Message data)
        {
            _carousel.ResetScroller();
        }

        public void SkipItems(int count)
        {
            StartCoroutine(waitScrolling(count));
        }

        private IEnumerator waitScrolling(int count)
        {
            int step = 0;
            while (step < count)
            {
                yield return new WaitForSecondsRealtime(0f);
                _carousel.SkipItem();
                step++;
                yield return null;
            }

            inScrolling = false;
            if (_data.Any())
            {
                var firstItem = _carousel.GetFirstVisibleElement();
                if (firstItem.user_id == _playerState.instance.playerId)
                {
                    updateSeenMessage(firstItem.room_id, firstItem.chunk, firstItem.chunk_ident);
                }

                if (count == 0)
                {
                    _eventDispatcher.instance.executeEvent("seen_message_notif_gui", firstItem.room_id);
                }
            }
        }

        private void InitItems(List<Message> data, bool destroyPrev = true, bool resetScroller = true, bool afterDelete = false)
        {
            _lastMessageChunkContext = -1;
            _carousel = new ChatCarousel<Message>(_scrollRect, this);
            _carousel.swapEnd = onDataEnd;

            if (destroyPrev)
            {
                foreach (var mes in _messages)
                {
                    if (mes != null)
                    {
#if UNITY_EDITOR
                        DestroyImmediate(mes.gameObject);
#else
                        UnityEngine.Object.Destroy(mes.gameObject);
#endif
                    }
                }

                _messages.Clear();
            }

            _carousel.Init(data);

            if (afterDelete) return;

            if (resetScroller || _lastData == null)
            {
                _carousel.ResetScroller();
            }
        }

        #region Request

        public void UpdateRequest(RequestMessage request)
        {
            Message req = _data.FirstOrDefault(x => x.requestId == request.id); // oldData

            if (req != null)
            {
                Message msg = new Message();

                msg = req;

                msg.requestMessage = request;

                if (request.requestStatus == Data.GameObjects.Clan.RequestStatus.fail
                    || request.requestStatus == Data.GameObjects.Clan.RequestStatus.reject
                    || request.requestStatus == Data.GameObjects.Clan.RequestStatus.apply)
                {
                    var chatMessage = _messages.FirstOrDefault(x => x.Data.requestId == request.id);
                    _data.Remove(req);
                    _data.Remove(msg);

                    if (chatMessage != null)
                    {
                        chatMessage.gameObject.disableDestroy();
                    }

                    InitItems(_data, true, false, true);
                }
                else
                {
                    _carousel.UpdateData(req, msg);
                }
            }
        }

        #endregion

        #region Message

        public void UpdateMessage(Message message)
        {
            Message req = _data.FirstOrDefault(x => x.room_id == message.room_id && x.chunk == message.chunk && x.chunk_ident == message.chunk_ident); // oldData

            if (req != null)
            {
                Message msg = new Message();
                msg = req;
                msg.status = message.status;
                msg.reports_cnt = message.reports_cnt;
                if (!string.IsNullOrEmpty(message.message))
                    msg.message = message.message;

                _carousel.UpdateData(req, msg);
            }
        }

        public void UpdateMessage(MessageAddress messageAddr)
        {
            Message req = _data.FirstOrDefault(x => x.room_id == messageAddr.room_id && x.chunk == messageAddr.chunk && x.chunk_ident == messageAddr.chunk_ident);

            if (req != null)
            {
                _carousel.UpdateItem(req);
            }
        }

        public void UpdateReports()
        {
            foreach(var item in _data)
            {
                item.canReport = false;
            }
            foreach (var mes in _messages)
            {
                mes.updateReport(false);
            }
        }

        #endregion

        public void setSeenEmptyHistory(string roomId)
        {
            _eventDispatcher.instance.executeEvent("seen_message_notif_gui", roomId);
        }

        private void activateContext(int chunk, int chunk_ident)
        {
            if (_lastMessageChunkContext != -1 && _lastMessageChunkIdentContext != -1)
            {
                deactivateContextLastMessage();
            }

            _lastMessageChunkContext = chunk;
            _lastMessageChunkIdentContext = chunk_ident;
        }

        private void updateSeenMessage(string roomId, int chunk, int chunk_ident)
        {
            ChatHelper.updateSeenMessages(roomId, chunk, chunk_ident);

            var first = _data.FirstOrDefault();
            if (first != null && (!inScrolling || first.isMyNewLabel) && first.chunk == chunk && first.chunk_ident == chunk_ident)
            {
                _eventDispatcher.instance.executeEvent("seen_message_notif_gui", roomId);
            }

            updateSeenMessage();
        }

        private void updateSeenMessage()
        {
            foreach (var mes in _messages)
            {
                mes.updateSeenStatus();
            }
        }

        private void deactivateContextLastMessage()
        {
            var chatMessage = _messages.FirstOrDefault(x => x.Data.chunk == _lastMessageChunkContext && x.Data.chunk_ident == _lastMessageChunkIdentContext);
            if (chatMessage != null)
            {
                _lastMessageChunkContext = -1;
                _lastMessageChunkIdentContext = -1;

                chatMessage.closeSubMenu();
            }
        }

        private bool isMyReport(Message data)
        {
            if (_getIsMyReportFunc != null && data != null)
            {
                return _getIsMyReportFunc(data.room_id, data.chunk, data.chunk_ident);
            }

            return false;
        }
    }
}
