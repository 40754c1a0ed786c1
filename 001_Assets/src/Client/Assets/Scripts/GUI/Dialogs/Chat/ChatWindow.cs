/*
 * Drives a chat dialog made of a list of room toggles, a general message view and a clan request
 * view, and sends every user action outward through public Action callbacks rather than calling
 * services itself. The owner pushes data in through methods such as setAvailableRooms,
 * addMessages, setRequestsMessage, setPinnedMsg and lockBtnOnCooldown, and listens to callbacks
 * such as onChannelChange, onSendMessage and onMuteChannel. Selecting a room toggle runs
 * activateAnotherChannel, which stores the current channel id, shows the buttons that fit that
 * room type and applies the room's ban state. _currentType switches between the General and
 * Request tabs and decides which view receives inserts and updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using Data.GameObjects.Chat;
using Game;
using Game.Auxiliary;
using Game.Chat;
using GameGUI.Widgets;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Chat
{
    /// <summary>
    /// Shared state such as _currentChannel, _currentType and the mute flags is read by nearly
    /// every handler, so the order in which the owner calls the public methods changes what each
    /// one does.
    /// </summary>
    public class ChatWindow : GUIDialog
    {
        /// <summary>
        /// Tag for the warnings logged when destroyOldRooms drops toggles or finds no room left.
        /// </summary>
        private static readonly string LogTag = "ChatWindow";

        [SerializeField] private GUILocalized _guiLocalized;
        /// <summary>
        /// Holds every message of the current channel; addMessages and the update methods mainly
        /// target this view.
        /// </summary>
        [SerializeField] private ChatView _chatView;
        /// <summary>
        /// Holds request-type messages only, filled by setRequestsMessage or by the filtered insert
        /// in addMessages.
        /// </summary>
        [SerializeField] private ChatView _requestView;
        /// <summary>
        /// The two tabs are switched through alpha and blocksRaycasts, so both views stay active
        /// and keep their pooled items.
        /// </summary>
        [SerializeField] private CanvasGroup _chatGroup;
        [SerializeField] private CanvasGroup _requestGroup;
        [SerializeField] private ChatMessage _messagePrefab;
        /// <summary>
        /// Shows the localized "unavailable" or "empty" text; addMessages hides it whenever
        /// messages arrive.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _troubleMsg;
        [SerializeField] private CustomInputField _messageInput;
        [SerializeField] private LockableButton _requestBtn;
        [SerializeField] private TimerRound _cooldownTimer;
        [SerializeField] private Text _muteChanelText;
        [SerializeField] private LockableButton _muteChanelBtn;
        [SerializeField] private LockableButton _mutePlayerBtn;
        [SerializeField] private Text _mutePlayerText;
        [SerializeField] private LockableButton _leaveBtn;
        [SerializeField] private LockableButton _writeMessageBtn;
        [SerializeField] private Transform _filters;
        [SerializeField] private Button _chatFilterGeneral;
        [SerializeField] private Button _chatFilterRequests;
        [SerializeField] private Text _requestsCount;
        [SerializeField] private GameObject _roomsGO;
        /// <summary>
        /// Template that setAvailableRooms clones under _roomsGO, once for each room id not yet in
        /// _roomsMenu.
        /// </summary>
        [SerializeField] private GameObject _roomGO;
        [SerializeField] private ScrollRect _menuScroll;
        /// <summary>
        /// Its height at Awake is cached in _scrollHeight and used as the base by
        /// changeScroolHeight.
        /// </summary>
        [SerializeField] private RectTransform _rectScroll;
        /// <summary>
        /// Hidden once a room list arrives; showChatTrouble shows it again while the General tab is
        /// active.
        /// </summary>
        [SerializeField] private GameObject _loadingRooms;

        [SerializeField] private PinnedMessage _pinnedMessage;

        public Action onRequestsTabShow;
        public Action onMessagesStartReached;
        public Action<string, RoomType> onChannelChange;
        public Action<string> onMuteChannel;
        public Action<string> onLeaveChannel;
        public Action<int, int> onMessageReport;
        public Action<int> onMutePlayer;
        public Action onUnMutePlayer;
        public Action<string> onSendMessage;
        public Action onDisableChat;
        public Action onRequestClick;
        public Action<string> onDonatorsClick;
        public Action<int, int> onPinned;
        public Action onUnpinned;
        /// <summary>
        /// Forwarded from both the chat view and the request view.
        /// </summary>
        public Action<string, Action<RecompenseHelper>> onDonateHero;

        /// <summary>
        /// Set by init; isMyReport returns false until it is set.
        /// </summary>
        private Func<string, int, int, bool> _getIsMyReportFunc;
        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        private LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();
        private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private LazyInjection<ILog> _log = new LazyInjection<ILog>();
        /// <summary>
        /// Remembered so lockBtnOnCooldown can restore the request button through setRequestStatus
        /// when the cooldown ends.
        /// </summary>
        private bool _requestAvalible;
        /// <summary>
        /// While true, requestClick shows the timer tooltip instead of invoking onRequestClick.
        /// </summary>
        private bool _requestCoolDown;
        private string _currentChannel;
        /// <summary>
        /// When true, addMessages passes a skip count of 0 to the chat view.
        /// </summary>
        private bool _currentChMuteState;
        private bool _curretPrivateMuteState;
        /// <summary>
        /// Fallback mute duration passed to onMutePlayer when the configured min or max ban time is
        /// 0.
        /// </summary>
        private const int DefaultMute = 7200;
        private float _scrollHeight;
        private CustomKeyboard _customKeyb;
        private MessageBoxWindow _leaveWarning;
        private MessageBoxWindow _lockUserWarning;
        private IGUITimer _guiTimer;

        private new const float MessagesStartTriggerPosition = 0.9f;
        /// <summary>
        /// Toggles kept in step with the latest room list; every lookup matches by room id.
        /// </summary>
        private List<ChatToggle> _roomsMenu;
        /// <summary>
        /// False while the current room carries a ban; writeMessage then does not focus the input.
        /// </summary>
        private bool _canAddMessage = true;
        /// <summary>
        /// Set when the chat view reports the end of its data, passed to SetupPoolItem for the next
        /// history page, and cleared at the end of every addMessages call.
        /// </summary>
        private bool _afterHistoryLoad;
        private ChatType _currentType = ChatType.General;
        /// <summary>
        /// Refreshed on each input change and polled in Update to catch the touch keyboard's Done
        /// state.
        /// </summary>
        private TouchScreenKeyboard _keyboard;
        private const string RequestAvalibleBtnLoc = "clans/clan_window/chat/button/hero_request";
        private const string RequestUnableHoverLoc = "hero_request_unable";
        private const string RequestCooldownBtnLoc = "dialog/general/button/restarting";
        private const string ChatUnavailable = "chat_unavailable";

        protected override void Awake()
        {
            base.Awake();
            // Each edit refreshes the _keyboard reference that Update reads.
            _messageInput.onValueChanged.AddListener(getKeyboard);
            _troubleMsg.gameObject.SetActive(false);
            // Caching the height before the pinned message reports any change keeps repeated
            // changes from adding up, because every resize starts from this base.
            _scrollHeight = _rectScroll.sizeDelta.y;
            _pinnedMessage.onChangeMessageHeight += changeScroolHeight;
            _messagePrefab.gameObject.SetActive(false);
            _pinnedMessage.gameObject.SetActive(false);
            // May be null; lockBtnOnCooldown then treats any cooldown as finished.
            _guiTimer = TheGame.ioc.getClass<IGUITimer>(false);

            // Unsubscribing first keeps each click handler attached at most once.
            _mutePlayerBtn.onClick -= onMutePlayerClick;
            _mutePlayerBtn.onClick += onMutePlayerClick;
            _muteChanelBtn.onClick -= onMuteChannelClick;
            _muteChanelBtn.onClick += onMuteChannelClick;
            _leaveBtn.onClick -= onLeaveClick;
            _leaveBtn.onClick += onLeaveClick;

            _roomsMenu = new List<ChatToggle>();
        }

        protected override void Start()
        {
            base.Start();
            // The view gets isMyReport rather than the stored func, so init can run after Start
            // and still take effect.
            _chatView.init(isMyReport);
            _chatView.onDonateHero += onDonateHero;
            _chatView.onShowInfo += onDonatorsClick;
            _chatView.onMessageReport += onMessageReport;
            _chatView.onPinned += onPinned;
            _pinnedMessage.onUnpinned += onUnpinned;
            _requestView.onDonateHero += onDonateHero;
            _requestView.onShowInfo += onDonatorsClick;
            // Reaching the start of loaded data flags the next addMessages page as history and
            // asks the owner for older messages.
            _chatView.onDataEnd += () =>
            {
                _afterHistoryLoad = true;
                onMessagesStartReached?.Invoke();
            };
            _requestBtn.onClick -= requestClick;
            _requestBtn.onClick += requestClick;
            // RemoveAllListeners drops listeners added at runtime, so each filter button keeps
            // exactly one added handler.
            _chatFilterGeneral.onClick.RemoveAllListeners();
            _chatFilterGeneral.onClick.AddListener(() => { showGeneral(); });
            _chatFilterRequests.onClick.RemoveAllListeners();
            _chatFilterRequests.onClick.AddListener(() => { showRequests(); });
            // The General tab is shown by default, so only the Requests filter button starts
            // visible.
            _chatFilterGeneral.gameObject.SetActive(false);
            _writeMessageBtn.onClick -= writeMessage;
            _writeMessageBtn.onClick += writeMessage;
        }

        public void init(Func<string, int, int, bool> getIsMyReportFunc)
        {
            _getIsMyReportFunc = getIsMyReportFunc;
        }

        public void Update()
        {
            // The message is sent only when the touch keyboard is Done, its text is not empty, the
            // input has focus and a listener exists.
            if (_keyboard != null && _keyboard.status == TouchScreenKeyboard.Status.Done &&
                !string.IsNullOrEmpty(_keyboard.text) && _messageInput.isFocused && onSendMessage != null)
            {
                onSendMessage.Invoke(_keyboard.text);
                // Clearing the text stops the next frame from sending the same message again.
                _keyboard.text = string.Empty;
            }
        }

        protected override void OnDestroy()
        {
            _chatView.onDonateHero -= onDonateHero;
            _chatView.onShowInfo -= onDonatorsClick;
            _chatView.onMessageReport -= onMessageReport;
            _chatView.onPinned += onPinned;
            _pinnedMessage.onUnpinned -= onUnpinned;
            _requestView.onDonateHero -= onDonateHero;
            _requestView.onShowInfo -= onDonatorsClick;
            _pinnedMessage.onChangeMessageHeight -= changeScroolHeight;
            // The owner is told the chat is gone before the custom keyboard is closed and the base
            // teardown runs.
            onDisableChat?.Invoke();
            if (_customKeyb != null)
                _customKeyb.closeSend();
            base.OnDestroy();
        }

        protected override void closeImpl()
        {
            base.closeImpl();
            // clear message item data on close
            _chatView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), _currentType, _currentChannel,
                false);
            // The request view is emptied the same way, using the current tab and channel.
            _requestView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), _currentType, _currentChannel,
                false);
            if (_customKeyb != null) _customKeyb.closeSend();
        }

        public void updateRequestsCount(int requestsCount, bool initial)
        {
            // The initial flag does not change what is shown; only the count is written.
            _requestsCount.text = requestsCount.ToString();
        }

        public void setRequestStatus(bool avalible)
        {
            _requestAvalible = avalible;
            // The label is reset to the request text on every call, which also replaces the
            // cooldown label set by lockBtnOnCooldown.
            _requestBtn.label.text = _localization.instance.localizedOrKey(RequestAvalibleBtnLoc);
            if (avalible)
            {
                _requestBtn.unlockButton(GUIConstant.ButtonInfo);
            }
            else
            {
                // A locked button shows the hover key explaining why a request is not possible.
                _requestBtn.lockButton(RequestUnableHoverLoc);
            }
        }

        private void requestClick()
        {
            // Without a subscriber the click does nothing. During a cooldown, the tooltip appears
            // only if the timer object is visible.
            if (onRequestClick != null)
            {
                if (!_requestCoolDown)
                {
                    onRequestClick.Invoke();
                }
                else if (_cooldownTimer.gameObject.activeSelf)
                {
                    _cooldownTimer.showTooltip();
                }
            }
        }

        /// <summary>
        /// Rebuilds the room menu. Rooms are ranked by type plus 100 if ignored, existing toggles
        /// are reused by id and new ones are cloned, each toggle is re-initialized and muted as
        /// needed, and the activeRoom toggle is switched on with its ban applied. fromReboot also
        /// raises onChannelChange for that room. Stale toggles are removed last.
        /// </summary>
        public void setAvailableRooms(List<RoomInfo> rooms, string activeRoom, bool fromReboot = false)
        {
            // Index of the active room in the sorted order, used for the scroll position.
            int rouneActive = 0;
            int roomInd = 0;
            _loadingRooms.SetActive(false);

            // A non-empty list unlocks the action buttons that showChatTrouble may have locked.
            if (rooms.Any())
            {
                changeActiveBtnsState(true);
            }

            // sortRoomList only writes orderInd; the OrderBy below does the actual ordering.
            sortRoomList(rooms);
            foreach (var room in rooms.OrderBy(x => x.orderInd))
            {
                ChatToggle roomMenu;
                // Добавляем новые комнаты
                if (!_roomsMenu.Any(x => x.id == room.id))
                {
                    var newGO = Instantiate(_roomGO, _roomsGO.transform);
                    newGO.transform.localScale = Vector3.one;
                    newGO.SetActive(true);
                    roomMenu = newGO.GetComponent<ChatToggle>();
                    // New toggles report selection to activateAnotherChannel; destroyOldRooms
                    // unsubscribes them again.
                    roomMenu.onToggleOn += activateAnotherChannel;
                    // The order id is copied only when the toggle is created; later changes come
                    // from onMuteChannelClick.
                    roomMenu.oderId = room.orderInd;
                    _roomsMenu.Add(roomMenu);
                }
                else
                {
                    roomMenu = _roomsMenu.First(x => x.id == room.id);
                }

                // Type, id, friend and ban info are refreshed on every call, so reused toggles
                // pick up server changes.
                roomMenu.init(room.type, room.id, room.friendId, room.banInfo);

                // Ignored rooms are shown muted, and the current channel's mute flag follows.
                if (room.isIgnore)
                {
                    roomMenu.muteChannel(true);
                    if (room.id == _currentChannel)
                    {
                        _currentChMuteState = true;
                    }
                }

                // Friend-locked rooms are muted; a private room without a friend lock gets
                // unMuteFriend.
                if (room.isFriendLock)
                {
                    roomMenu.muteChannel(true);
                }
                else
                {
                    if (!room.isFriendLock && room.type == RoomType.@private)
                    {
                        roomMenu.unMuteFriend();
                    }
                }

                if (room.id == activeRoom)
                {
                    rouneActive = roomInd;
                    roomMenu.activateToogle();
                    isRoomBan(room.banInfo);
                    if (fromReboot)
                    {
                        onChannelChange?.Invoke(room.id, room.type);
                    }
                }

                roomInd++;
            }

            // For example, an active index of 2 among 5 rooms gives 1 - 2/5 = 0.6, while the first
            // room gives 1, the top of the list.
            _menuScroll.verticalNormalizedPosition = 1 - (float)rouneActive / rooms.Count;
            // Runs after the new toggles exist, so a removed active room can hand selection to a
            // surviving one.
            destroyOldRooms(rooms);
        }

        public void destroyOldRooms(List<RoomInfo> rooms)
        {
            // Iterating backwards lets RemoveAt run without shifting entries not yet visited.
            for (int i = _roomsMenu.Count - 1; i >= 0; i--)
            {
                if (rooms.All(x => x.id != _roomsMenu[i].id))
                {
                    var tmpChat = _roomsMenu[i];
                    _log.instance.Log(LogLevels.Warning, LogTag, "Room by id: " + tmpChat.id + " was destroyed.");
                    // If the removed toggle was selected, the first other toggle whose id is still
                    // in the list gets selected. If there is none, the whole window closes.
                    if (tmpChat.isOn)
                    {
                        var roomMenu = _roomsMenu.FirstOrDefault(x => x != tmpChat && rooms.Any(r => r.id == x.id));
                        if (roomMenu == null)
                        {
                            _log.instance.Log(LogLevels.Warning, LogTag, "All rooms destroy!");
                            close();
                        }
                        else
                        {
                            roomMenu.activateToogle();
                        }
                    }

                    _roomsMenu.RemoveAt(i);
                    tmpChat.onToggleOn -= activateAnotherChannel;
                    // Removed toggles are deactivated, not destroyed.
                    tmpChat.gameObject.SetActive(false);
                }
            }
        }

        public void setPinnedMsg(string msg)
        {
            // A null or empty text puts the pinned message into its inactive state.
            if (!string.IsNullOrEmpty(msg))
            {
                _pinnedMessage.init(msg);
            }
            else
            {
                _pinnedMessage.setInactiveState();
            }
        }

        /// <summary>
        /// With index 1 on the General tab, the whole chat pool is replaced if the first message is
        /// the player's own, and the messages are inserted otherwise. With index 1 on the Request
        /// tab, requests go to the request view and all messages go to the chat view. Any other
        /// index is a history page that replaces the pool and skips skipCount items.
        /// </summary>
        public void addMessages(List<Data.GameObjects.Chat.Message> messages, int index, int skipCount)
        {
            // loadingActive comes from GUIDialog and is cleared as soon as any batch arrives.
            loadingActive = false;
            var needSkipCount = false;
            _troubleMsg.gameObject.SetActive(false);
            // Only the first message decides the branch; an empty list gives null, so General
            // inserts nothing.
            var msg = messages.FirstOrDefault();
            if (index == 1 && _currentType == ChatType.General)
            {
                if (msg != null && msg.user_id == _playerState.instance.playerId)
                {
                    _afterHistoryLoad = false;
                    _chatView.SetupPoolItem(messages, _currentType, _currentChannel, _afterHistoryLoad);
                }
                else
                {
                    _chatView.InsertItems(messages);
                }
            }
            else if (index == 1 && _currentType == ChatType.Request)
            {
                _afterHistoryLoad = false;
                _requestView.InsertItems(
                    messages.Where(x => x.messageType == Data.GameObjects.Chat.MessageType.request).ToList());
                _chatView.InsertItems(messages);
                // A new own non-request message arriving while the Request tab is open switches
                // back to General.
                if (msg != null && msg.messageType != Data.GameObjects.Chat.MessageType.request && msg.isMyNewLabel)
                {
                    showGeneral();
                }
            }
            else
            {
                // The scrolling flag is set before the pool is rebuilt for a history page.
                _chatView.inScrolling = true;
                _chatView.SetupPoolItem(messages, _currentType, _currentChannel, _afterHistoryLoad);
                needSkipCount = true;
            }

            if (_currentChMuteState)
            {
                needSkipCount = false;
            }

            // For example, a history page with skipCount 20 skips 20 items, but a muted channel
            // skips 0.
            _chatView.SkipItems(needSkipCount ? skipCount : 0);
            _afterHistoryLoad = false;
        }

        public void updateRequest(RequestMessage request)
        {
            // Request updates go to both views whatever tab is active.
            _chatView.UpdateRequest(request);
            _requestView.UpdateRequest(request);
        }

        public void updateMessage(Data.GameObjects.Chat.Message updmessage)
        {
            // Message updates are ignored while the Request tab is active.
            if (_currentType == ChatType.General)
            {
                _chatView.UpdateMessage(updmessage);
            }
        }

        public void updateMessage(MessageAddress updMessageAddr)
        {
            if (_currentType == ChatType.General)
            {
                _chatView.UpdateMessage(updMessageAddr);
            }
        }

        public void updateReportMessage()
        {
            if (_currentType == ChatType.General)
            {
                _chatView.UpdateReports();
            }
        }

        public void setLoading(bool isLoad, bool showMessage = true)
        {
            // The trouble text is hidden while loading and shown when loading ends, unless
            // showMessage is false.
            loadingActive = isLoad;
            if (showMessage)
                _troubleMsg.gameObject.SetActive(!isLoad);
        }

        public void showChatTrouble(bool isTrouble)
        {
            _troubleMsg.gameObject.SetActive(isTrouble);
            // Trouble locks every action button and hides the pinned message. Clearing trouble
            // only hides the text; setAvailableRooms unlocks the buttons later.
            if (isTrouble)
            {
                _guiLocalized.translate("unavailable", _troubleMsg);
                changeActiveBtnsState(false);
                _pinnedMessage.setInactiveState();
            }

            // On the General tab the pool is cleared and the rooms loading indicator shown,
            // whether or not trouble is set; only the chat alpha depends on isTrouble.
            if (_currentType == ChatType.General)
            {
                _chatGroup.alpha = isTrouble ? 0 : 1;
                loadingActive = false;
                _loadingRooms.SetActive(true);
                _chatView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), _currentType, _currentChannel,
                    false);
            }
        }

        public void showChatEmpty()
        {
            _troubleMsg.gameObject.SetActive(true);
            _guiLocalized.translate("empty", _troubleMsg);
            loadingActive = false;
            _chatView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), _currentType, _currentChannel,
                false);
            // Records that the empty history of this channel has been seen.
            _chatView.setSeenEmptyHistory(_currentChannel);
            _requestView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), _currentType, _currentChannel,
                false);
        }

        private void isRoomBan(BanInfo ban)
        {
            // A null ban allows writing and unlocks the write button.
            _canAddMessage = ban == null;
            if (_canAddMessage)
            {
                _writeMessageBtn.unlockButton(null);
            }
            else
            {
                // With a ban, the button is locked with a countdown tooltip, using a different
                // text key for private rooms. If no toggle matches the current channel, the button
                // is left as it was but writing stays blocked.
                var tmpToogle = _roomsMenu.FirstOrDefault(x => x.id == _currentChannel);
                if (tmpToogle != null)
                {
                    var key = tmpToogle.type == RoomType.@private ? "you_on_blacklist" : "blacklist";
                    var settings =
                        new Tooltip.Settings(_writeMessageBtn.gameObject, key, null)
                        {
                            duration = (int) (ban.expired_at - _serverTime.instance.nowTimestamp),
                            timerFormat = span =>
                                span.TotalDays >= 1
                                    ? TimeFormatter.formatTimeOneWord(span)
                                    : TimeFormatter.formatTimeShortTimer(span)
                        };
                    _writeMessageBtn.lockButton(settings);
                }
            }
        }

        public void lockBtnOnCooldown(long cooldownTime)
        {
            // A positive cooldown and a timer service show the timer, the recharge sprite and the
            // cooldown label. Otherwise the timer hides and the button goes back to its remembered
            // availability.
            if (_guiTimer != null && cooldownTime > 0)
            {
                _cooldownTimer.transform.SetAsLastSibling();
                _cooldownTimer.showEnding(cooldownTime, ClanGOHelper.playerClanData.cooldowns.clan_hero_exp);
                _cooldownTimer.showBack(GUIConstant.ColorCooldown);
                _requestCoolDown = true;
                _requestBtn.btnBack.sprite = GUIConstant.ButtonRecharge;
                _requestBtn.activeSprite = GUIConstant.ButtonRecharge;

                _requestBtn.label.text = _localization.instance.localizedOrKey(RequestCooldownBtnLoc);
            }
            else
            {
                _cooldownTimer.hide();
                _requestCoolDown = false;
                setRequestStatus(_requestAvalible);
            }
        }

        private void activateAnotherChannel(RoomType type, string channelId, BanInfo banInfo)
        {
            // Switching to a new channel clears the history flag, notifies the owner and empties
            // the pool; the clear still uses the previous channel id because _currentChannel is
            // updated afterwards.
            if (_currentChannel != channelId)
            {
                _afterHistoryLoad = false;
                onChannelChange?.Invoke(channelId, type);
                _chatView.SetupPoolItem(new List<Data.GameObjects.Chat.Message>(), ChatType.General, _currentChannel,
                    false);
            }

            _currentChannel = channelId;
            _chatView.currentRoom = type;
            _requestView.currentRoom = type;
            // Channel mute applies to global, region, clan and noob rooms; request and filter
            // controls only to clan rooms; player mute and leave only to private rooms.
            _muteChanelBtn.gameObject.SetActive(type == RoomType.@global || type == RoomType.region ||
                                                type == RoomType.clan || type == RoomType.noob);
            _requestBtn.gameObject.SetActive(type == RoomType.clan);
            _filters.gameObject.SetActive(type == RoomType.clan);
            _mutePlayerBtn.gameObject.SetActive(type == RoomType.@private);
            _leaveBtn.gameObject.SetActive(type == RoomType.@private);
            // Every channel selection returns to the General tab.
            showGeneral();
            _writeMessageBtn.gameObject.SetActive(true);
            var tmpChat = _roomsMenu.FirstOrDefault(x => x.id == _currentChannel);
            if (tmpChat != null)
            {
                // Both the channel and the private mute states are read from the same toggle's
                // isMute.
                _currentChMuteState = tmpChat.isMute;
                _guiLocalized.translate(_currentChMuteState ? "unmute" : "mute", _muteChanelText);
                _curretPrivateMuteState = tmpChat.isMute;
                _guiLocalized.translate(_curretPrivateMuteState ? "unblock" : "block", _mutePlayerText);
            }

            isRoomBan(banInfo);
        }

        private void getKeyboard(string text)
        {
            // The typed text is ignored; the handler only refreshes the keyboard reference.
            _keyboard = _messageInput.getkeyBoard();
        }

        private void writeMessage()
        {
            if (_canAddMessage)
            {
                _messageInput.Select();
            }
        }

        private void onMutePlayerClick()
        {
            // An unmuted player gets a confirmation dialog, created once and reused: OK mutes for
            // the minimum time, the extra button for the maximum. An already muted player is
            // unmuted at once, but only if onUnMutePlayer has a listener.
            if (!_curretPrivateMuteState)
            {
                if (_lockUserWarning == null)
                {
                    MessageBoxWindow.Params wndParams = new MessageBoxWindow.Params()
                    {
                        okButtonLocale = null,
                        descriptionLocale = null,
                        titleType = MessageBoxWindow.TitleType.message,
                        buttonType = MessageBoxWindow.ButtonsType.OkCancel,
                        singleShow = true
                    };
                    _lockUserWarning =
                        SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.LockUserChat, wndParams);
                    // If show returns null, the field stays null and the next click tries to
                    // create the dialog again.
                    if (_lockUserWarning != null)
                    {
                        _lockUserWarning.onOk += onMuteSometimeClick;
                        _lockUserWarning.OnAdditionalButtonAction += onMuteForeverClick;
                    }
                }
                else
                {
                    _lockUserWarning.show();
                }
            }
            else if (onUnMutePlayer != null)
            {
                var tmpChat = _roomsMenu.FirstOrDefault(x => x.id == _currentChannel);
                if (tmpChat != null)
                {
                    tmpChat.muteChannel(false);
                    onUnMutePlayer();
                    _curretPrivateMuteState = false;
                    _guiLocalized.translate("block", _mutePlayerText);
                }
            }
        }

        private void onMuteSometimeClick()
        {
            if (onMutePlayer != null)
            {
                var minTimeBan = ChatHelper.chatData.ban_time.min;
                // For example, a configured minimum of 0 sends 7200; any other value is sent as
                // is.
                minTimeBan = minTimeBan == 0 ? DefaultMute : minTimeBan;
                onMutePlayer(minTimeBan);
            }

            // The local state and label flip even when no listener received the mute.
            _curretPrivateMuteState = true;
            _guiLocalized.translate("unblock", _mutePlayerText);
        }

        private void onMuteForeverClick()
        {
            if (onMutePlayer != null)
            {
                var maxTimeBan = ChatHelper.chatData.ban_time.max;
                // Same fallback as the minimum: a maximum of 0 sends 7200.
                maxTimeBan = maxTimeBan == 0 ? DefaultMute : maxTimeBan;
                onMutePlayer(maxTimeBan);
            }

            _curretPrivateMuteState = true;
            _guiLocalized.translate("unblock", _mutePlayerText);
        }

        private void onMuteChannelClick()
        {
            // Nothing changes without a listener. Otherwise the mute state flips and the order id
            // moves by 100, matching the +100 that sortRoomList gives ignored rooms, so muted
            // rooms sort after unmuted ones; then the menu siblings are reordered.
            if (onMuteChannel != null)
            {
                onMuteChannel(_currentChannel);
                var tmpChat = _roomsMenu.FirstOrDefault(x => x.id == _currentChannel);
                if (tmpChat != null)
                {
                    tmpChat.muteChannel(false);
                    _currentChMuteState = !_currentChMuteState;
                    // For example, an order id of 3 becomes 103 when muted and goes back to 3 when
                    // unmuted.
                    tmpChat.oderId = _currentChMuteState ? tmpChat.oderId + 100 : tmpChat.oderId - 100;
                    _guiLocalized.translate(_currentChMuteState ? "unmute" : "mute", _muteChanelText);
                    changeExistRoomOrder();
                }
            }
        }

        private void onLeaveClick()
        {
            // The leave dialog is created once and reused. OK hides it and passes the channel that
            // is current at the moment OK is pressed.
            if (_leaveWarning == null)
            {
                MessageBoxWindow.Params wndParams = new MessageBoxWindow.Params()
                {
                    okButtonLocale = null,
                    descriptionLocale = null,
                    titleType = MessageBoxWindow.TitleType.message,
                    buttonType = MessageBoxWindow.ButtonsType.OkCancel,
                    singleShow = true
                };
                _leaveWarning =
                    SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.LeaveConversation, wndParams);
                if (_leaveWarning != null)
                {
                    _leaveWarning.customOkCancelBtn(GUIConstant.ButtonAction, GUIConstant.ButtonWarning);
                    _leaveWarning.onOk += () =>
                    {
                        _leaveWarning.hide();
                        onLeaveChannel?.Invoke(_currentChannel);
                    };
                }
            }
            else
            {
                _leaveWarning.show();
            }
        }

        [ContextMenu("Show Requests")]
        public void showRequests()
        {
            // Only the chat group is hidden here; the request group becomes visible when
            // setRequestsMessage delivers data.
            _currentType = ChatType.Request;
            _chatGroup.alpha = 0;
            _chatGroup.blocksRaycasts = false;
            onRequestsTabShow?.Invoke();
            _chatFilterGeneral.gameObject.SetActive(true);
            _chatFilterRequests.gameObject.SetActive(false);
        }

        public void setRequestsMessage(List<Data.GameObjects.Chat.Message> requests)
        {
            // Shows the request group and fills it with the given list, replacing earlier items.
            _requestGroup.alpha = 1;
            _requestGroup.blocksRaycasts = true;
            _requestView.SetupPoolItem(requests, _currentType, _currentChannel, false);
        }

        [ContextMenu("Show General")]
        public void showGeneral()
        {
            _currentType = ChatType.General;
            _chatGroup.alpha = 1;
            _chatGroup.blocksRaycasts = true;
            _requestGroup.alpha = 0;
            _requestGroup.blocksRaycasts = false;
            _chatFilterGeneral.gameObject.SetActive(false);
            _chatFilterRequests.gameObject.SetActive(true);
        }

        private void changeScroolHeight(float change)
        {
            // The new height is the cached base minus the change, so a base of 600 and a change of
            // 80 give 520. The object is then deactivated and reactivated.
            _rectScroll.sizeDelta = new Vector2(_rectScroll.rect.width, _scrollHeight - change);
            _rectScroll.gameObject.SetActive(false);
            _rectScroll.gameObject.SetActive(true);
        }

        private void changeActiveBtnsState(bool isActive)
        {
            // Unlocking restores the cooldown timer and label if a cooldown is still flagged.
            // Locking hides the timer and resets the label to the request text.
            if (isActive)
            {
                _writeMessageBtn.unlockButton(null);
                _muteChanelBtn.unlockButton(null);
                _mutePlayerBtn.unlockButton(null);
                _requestBtn.unlockButton(null);
                _leaveBtn.unlockButton(null);
                if (_requestCoolDown)
                {
                    _cooldownTimer.gameObject.SetActive(true);
                    _requestBtn.label.text = _localization.instance.localizedOrKey(RequestCooldownBtnLoc);
                }
            }
            else
            {
                _writeMessageBtn.lockButton(ChatUnavailable);
                _muteChanelBtn.lockButton(ChatUnavailable);
                _mutePlayerBtn.lockButton(ChatUnavailable);
                _requestBtn.lockButton(ChatUnavailable);
                _leaveBtn.lockButton(ChatUnavailable);
                _cooldownTimer.gameObject.SetActive(false);
                _requestBtn.label.text = _localization.instance.localizedOrKey(RequestAvalibleBtnLoc);
            }
        }

        /// <summary>
        /// Sets orderInd to the numeric value of the room type plus 100 for ignored rooms, so a
        /// type value of 2 becomes 102; ignored rooms sort after the others as long as type values
        /// stay below 100.
        /// </summary>
        private void sortRoomList(List<RoomInfo> rooms)
        {
            foreach (var room in rooms)
            {
                room.orderInd = (int) room.type;
                if (room.isIgnore)
                {
                    room.orderInd += 100;
                }
            }
        }

        private void changeExistRoomOrder()
        {
            // Sibling indexes follow ascending order id. OrderBy is stable, so ties keep their
            // list order.
            var tmpArr = _roomsMenu.OrderBy(x => x.oderId).ToArray();
            for (var i = 0; i < tmpArr.Count(); i++)
            {
                tmpArr[i].siblingIndex = i;
            }
        }

        private bool isMyReport(string roomID, int chunk, int chunk_ident)
        {
            // Returns false when init has not supplied a func.
            if (_getIsMyReportFunc != null)
            {
                return _getIsMyReportFunc(roomID, chunk, chunk_ident);
            }

            return false;
        }
    }
}
