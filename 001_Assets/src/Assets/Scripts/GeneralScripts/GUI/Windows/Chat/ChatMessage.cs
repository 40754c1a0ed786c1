/*
 * Renders one chat Message as a carousel row in one of three forms: a user text message, a
 * hero-card donation request with a progress bar, or a centered service notice about a ban.
 * SetEnvironment must run before Init, because Init calls the _onActivateContext callback and
 * isOurMsg compares against the stored user id. Init resets the reused row, sets its layout height
 * and switches visuals by message type. Text-row height is measured later in OnRenderObject and
 * cached in Data.size. Update polls visibility inside the scroll rect, and after two seconds of
 * continuous visibility it reports the message through _onSeen. Tapping a message toggles a copy,
 * report or pin submenu and reports the active context back to the owner.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core.Utilities.UniPasteBoard;
using Data;
using Data.GameObjects;
using Data.GameObjects.Chat;
using Data.GameObjects.Clan;
using Game.Auxiliary;
using TMPro;

namespace GameGUI.Windows.Chat
{
    public class ChatMessage : MonoBehaviour, ICarouselItem<Message>, IDisposable
    {
        private const float MarginSmall = 180f;
        /// <summary>
        /// Evaluates to 248, which is MarginSmall plus 68.
        /// </summary>
        private const float MarginLarge = MarginSmall + 68f;

        /// <summary>
        /// Added to the measured text height in OnRenderObject to give the full row height.
        /// </summary>
        private const float TitleHeight = 140;
        /// <summary>
        /// Fixed minimum row height for donation requests, set in calculateELementSize; request
        /// rows are never measured.
        /// </summary>
        private const float RequestHeight = 440;

        /// <summary>
        /// Used instead of SystemMinHeight when the service text is wider than SystemMaxTextWidth
        /// and needs more room.
        /// </summary>
        private const float SystemMaxHeight = 200;
        private const float SystemMinHeight = 120;

        private const float SystemMaxTextWidth = 1110;

        /// <summary>
        /// Seconds a row must stay inside the scroll viewport before it counts as seen; multiplied
        /// by 1000 (2000 ms) for the scheduler.
        /// </summary>
        private const int TimeoutToSeenSec = 2;

        /// <summary>
        /// InfoLoc labels the button on the player's own request, and DonateLoc labels it on other
        /// players' requests.
        /// </summary>
        private const string InfoLoc = "clans/clan_window/chat/button/hero_request_donators";
        private const string DonateLoc = "clans/clan_window/chat/button/donate";
        /// <summary>
        /// Tooltip state keys picked by getToolTipInfo from the current donate status.
        /// </summary>
        private const string DonateLimit = "hero_donate_unable_limit";

        private const string DonateRarityLimit = "hero_donate_rarity_unable_limit";
        private const string DonateHaventCard = "hero_donate_unable_no_cards";
        private const string DonateCardOnRequest = "hero_donate_unable_you_request";
        private const string CardsHaveLoc = "clans/clan_window/chat/user_hero_request_you_count";

        private const string ReportLoc = "chat/button/report";
        private const string ModeratedLoc = "chat/message/moderated";
        private const string PinLoc = "chat/button/pin";

        /// <summary>
        /// Resolved lazily through .instance; stopSeenTask uses _scheduler.safeInstance instead.
        /// </summary>
        protected LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        protected LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();

#pragma warning disable 0649
        [SerializeField] private LayoutElement                     _layoutElement;
        [SerializeField] private CanvasGroup                       _canvasGroup;
        [SerializeField] private RectTransform                     _messageArea;
        [SerializeField] private ProfileView                       _profile;
        [SerializeField] private GameObject                        _nickNameGo;

        [SerializeField] private RectTransform                     _avatarBack;
        [SerializeField] private Image                             _avatarBackImg;
        [SerializeField] private Image                             _background;
        [SerializeField] private GameObject                        _banIcon;

        [SerializeField] private Text                              _timeText;
        [SerializeField] private Text                              _mainMessage;
        [SerializeField] private Button                            _messageBtn;
        [SerializeField] private Button                            _copyBtn;
        [SerializeField] private VerticalLayoutGroup               _commonLayout;
        
        [SerializeField] private Button                            _pinnedBtn;
        [SerializeField] private TextMeshProUGUI                   _pinnedText;

        [SerializeField] private Button                            _reportBtn;
        [SerializeField] private TextMeshProUGUI                   _reportText;
        [SerializeField] private Image                             _reportImg;
        [SerializeField] private RectTransform                     _reportTooltipAnchor;
        [SerializeField] private RectTransform                     _alreadyReportedGo;
        [SerializeField] private Text                              _alreadyReportedCount;
        [SerializeField] private Image                             _alreadyReportedIcon;

        [SerializeField] private RectTransform                     _systemMessageParent;
        [SerializeField] private Text                              _systemMessage;
        [SerializeField] private RectTransform                     _systemMessageRect;
        [SerializeField] private LayoutElement                     _systemMessageLayout;

        [SerializeField] private GameObject                        _request;
        [SerializeField] private Image                             _heroAvatar;
        [SerializeField] private Text                              _counts;
        [SerializeField] private Slider                            slider;
        [SerializeField] private RectTransform                     _sliderRect;
        [SerializeField] private Image                             _additionalProgress;

        [SerializeField] private Text                              _donateBtnText;
        [SerializeField] private ButtonExtended                    _donateBtn;
        [SerializeField] private Image                             _donateSprite;
        [SerializeField] private Text                              _requestLabel;
        [SerializeField] private Text                              _cardsHave;
        [SerializeField] private GameObject                        _requestDataObj;
        [SerializeField] private GameObject                        _loading;
        [SerializeField] private GameObject                        _seenRect;

#pragma warning restore 0649

        public Message Data { get; set; }

        public RectTransform Rect => (RectTransform) transform;

        /// <summary>
        /// Rebuilt by getToolTipInfo before each tooltip, so the value set in Awake only serves
        /// until the first locked donate click.
        /// </summary>
        private Tooltip.Settings tooltipSettings;
        private long             _selfUserId;
        private RoomType         _roomType;
        /// <summary>
        /// Copied from the request in requestDataUpdate; chooses the donate button sprite and the
        /// tooltip text.
        /// </summary>
        private DonateStatus     currentDonateStatus = DonateStatus.possible;
        
        /// <summary>
        /// Listeners are removed before they are added, so repeated wiring does not stack duplicate
        /// handlers. The copy and pin buttons are optional and null-checked, while the message and
        /// report buttons must be assigned.
        /// </summary>
        public void Awake()
        {
            tooltipSettings = new Tooltip.Settings(this._donateBtn.gameObject, String.Empty);

            _messageBtn.onClick.RemoveAllListeners();
            _reportBtn.onClick.RemoveAllListeners();
            _messageBtn.onClick.AddListener(onMessageClick);
            _reportBtn.onClick.AddListener(onReportClick);

            if (_copyBtn != null)
            {
                _copyBtn.onClick.RemoveAllListeners();
                _copyBtn.onClick.AddListener(onCopyClick);
            }
            
            if (_pinnedBtn != null)
            {
                _pinnedBtn.onClick.RemoveAllListeners();
                _pinnedBtn.onClick.AddListener(pinnedMessage);
            }

            _reportText.text = _localization.instance.localizedOrKey(ReportLoc);

            if (_pinnedText != null)
            {
                _pinnedText.text = _localization.instance.localizedOrKey(PinLoc);
            }
        }

        /// <summary>
        /// Stores the viewer's id, the room type and the owner's callbacks. A null scrollRect turns
        /// off seen tracking, because checkVisibleToMakeSeen then never finds the row inside the
        /// viewport.
        /// </summary>
        public void SetEnvironment(long userID, 
                                   RoomType roomType, 
                                   Action<string> onShowInfo,
                                   Action<string, Action<RecompenseHelper>> onDonateHero,
                                   Action<int, int> onMessageReport,
                                   Action<int, int> onActivateContext,
                                   Action<string, int, int> onSeen,
                                   Action<int, int> onPinned,
                                   Func<Message, bool> getIsMyReportFunc,
                                   RectTransform scrollRect = null)
        {
            _selfUserId = userID;
            _roomType = roomType;
            _onShowInfo = onShowInfo;
            _onDonateHero = onDonateHero;
            _onMessageReport = onMessageReport;
            _onActivateContext = onActivateContext;
            _onSeen = onSeen;
            _onPinned = onPinned;
            _getIsMyReportFunc = getIsMyReportFunc;
            _scrollRect = scrollRect;
        }

        /// <summary>
        /// Cancels a pending seen timer when the carousel recycles this row.
        /// </summary>
        public void Clear()
        {
            stopSeenTask();
        }

        public void Dispose()
        {
        }

        private void OnDestroy()
        {
            stopSeenTask();
        }

        /// <summary>
        /// Text.preferredHeight only has a value after the text is set and laid out, so the height
        /// is measured here, once per Init, while _calculateSize is set. Example: text height 100
        /// plus TitleHeight 140 plus a visible report bar of 60 gives 300. The result is stored in
        /// both Data.size and minHeight.
        /// </summary>
        private void OnRenderObject()
        {
            if (_calculateSize)
            {
                float additionalHeight = 0;
                if (_alreadyReportedGo != null && _alreadyReportedGo.gameObject.activeSelf)
                {
                    additionalHeight += _alreadyReportedGo.rect.height;
                }
                Data.size = _mainMessage.preferredHeight + TitleHeight + additionalHeight;
                _layoutElement.minHeight = Data.size;
                _calculateSize = false;
            }

            // Alpha is forced back to 1 on every render.
            _canvasGroup.alpha = 1.0f;
        }

        private void Update()
        {
            // Runs every frame, but it returns at once after the message is seen.
            checkVisibleToMakeSeen();
        }

        [ContextMenu("leftize")]
        public void leftize()
        {
            _donateBtnText.text = _localization.instance.localizedOrKey(DonateLoc);

            if (!backgroundPositionChanged(true)) return;

            _avatarBack.anchorMin = _avatarBack.pivot = _avatarBack.anchorMax = new Vector2(0f, 1f);
            _avatarBack.anchoredPosition = new Vector2(0, 0);
            _avatarBackImg.color = GUIConstant.ColorInfo;
        }

        [ContextMenu("rightize")]
        public void rightize()
        {
            _donateSprite.sprite = GUIConstant.ButtonInfo;
            _donateBtnText.text = _localization.instance.localizedOrKey(InfoLoc);

            if (!backgroundPositionChanged(false)) return;

            _avatarBack.anchorMin = _avatarBack.pivot = _avatarBack.anchorMax = new Vector2(1f, 1f);
            _avatarBack.anchoredPosition = new Vector2(0, 0);
            _avatarBackImg.color = GUIConstant.ColorAction;
        }

        /// <summary>
        /// Own messages always use the player color. Other users' messages switch between unread
        /// and read colors based on _isSeen.
        /// </summary>
        private void updateBackgroundColor()
        {
            if (isOurMsg)
            {
                _background.color = GUIConstant.settings.chatColors.ChatPlayerColor;
            }
            else
            {
                _background.color = _isSeen ? GUIConstant.settings.chatColors.ChatOtherUserColor
                    : GUIConstant.settings.chatColors.ChatOtherUserUnreadColor;
            }
        }

        /// <summary>
        /// _isSeen is cleared first because rows are reused for other messages.
        /// </summary>
        public void Init(Message data)
        {
            _isSeen = false;

            // The old ban-user subscription is removed while Data still holds the old message,
            // since it is keyed by that message's ban user id.
            if (Data != null && Data.messageType == MessageType.service)
            {
                unsubscribeUserInfo(Data.serviceMessage.banUserId);
            }
            Data = data;

            // Must run after Data is replaced, because it reads the new message type and cached
            // size.
            calculateELementSize();

            _userId = data.user_id;
            name = $"{data.chunk} {data.chunk_ident}";

            // Service notices return early and skip the profile, timer, seen status, report
            // counter and context reset that follow.
            if (data.messageType == MessageType.service)
            {
                subscribeUserInfo(Data.serviceMessage.banUserId);
                setServiceMessage(data.serviceMessage);
                return;
            }

            activateMessageVisual();
            updateProfileInfo(data.user_id.ToString());

            _timeText.text = data.shortMonthTime ?? "";
            // Starts a timer on _timeText that keeps updating the text set on the line above.
            setMessageTimer(data.serverDateTime);

            _request.SetActive(data.messageType == MessageType.request);
            _mainMessage.gameObject.SetActive(!(data.messageType == MessageType.request));

            switch (data.messageType)
            {
                case MessageType.message:
                    setMessageData(data.message);
                    break;
                case MessageType.request:
                    setRequestData(data);
                    break;
            }

            // Layout follows authorship: own messages go to the right and others go to the left.
            if (isOurMsg) rightize();
            else leftize();

            updateSeenStatus();

            _banIcon.SetActive(data.isWriterBanned);

            // Moderated messages replace the text just set by setMessageData with the text plus a
            // colored note.
            if (data.status == Status.moderated)
            {
                setModeratedData(data.message);
            }

            // The report counter appears only on text messages that are not moderated or have been
            // reported.
            var showReport = data.messageType == MessageType.message &&
                             (data.status == Status.not_moderated || data.status == Status.reported);

            _alreadyReportedGo.gameObject.SetActive(showReport);
            if (showReport)
            {
                // Shows at least 1; for example, reports_cnt 0 displays "1".
                _alreadyReportedCount.text = Math.Max(1, data.reports_cnt).ToString();

                var isMyReportValue = isMyReport;
                _alreadyReportedIcon.color = isMyReportValue ? GUIConstant.ColorMyReportRed : Color.white;
                _alreadyReportedCount.color = isMyReportValue ? GUIConstant.ColorMyReportRed : _timeText.color;
            }

            // This overrides the cached-size branch of calculateELementSize, so every non-request
            // row is measured again on its next render.
            if (data.messageType != MessageType.request)
            {
                _calculateSize = true;
            }

            // Clears any context menu that belonged to the message this row showed before.
            _onActivateContext(-1, -1);
            closeSubMenu();
            updateReport(data.canReport);
        }

        /// <summary>
        /// When canReport is false, the report label and icon are greyed out, and onReportClick
        /// shows the limit tooltip instead of reporting.
        /// </summary>
        public void updateReport(bool canReport)
        {
            _canReport = canReport;

            _reportText.color = canReport ? Color.white : GUIConstant.settings.primaryColors.paltry;
            _reportImg.color = _reportText.color;
        }

        /// <summary>
        /// When true, OnRenderObject measures the row once and then clears this flag.
        /// </summary>
        private bool _calculateSize;

        /// <summary>
        /// Kept so that unsubscribeUserInfo can remove the same delegate it registered.
        /// </summary>
        private Action<GOUserInfoWrapper> _userUpdateAction;

        private bool _canReport;
        private long _userId;

        private bool isOurMsg
        {
            get { return _selfUserId == Data.user_id; }
        }

        private bool isMyReport
        {
            get { return _getIsMyReportFunc != null && _getIsMyReportFunc(Data); }
        }

        private ISchedulerTask _seenTask;
        private RectTransform  _scrollRect;
        private bool           _isSeen;

        private Action<string, Action<RecompenseHelper>> _onDonateHero;
        private Action<int, int> _onMessageReport;

        private Action<string>                   _onShowInfo;
        private Action<int, int>                 _onActivateContext;
        private Action<string, int, int>         _onSeen;
        private Action<int, int>                 _onPinned;
        private Func<Message, bool> _getIsMyReportFunc;

        /// <summary>
        /// True only for another user's message outside a private room that is either not
        /// moderated, or reported but not by this player. Because &amp;&amp; binds tighter than ||,
        /// !isMyReport applies only to the reported status.
        /// </summary>
        private bool canClickReportButton
        {
            get
            {
                return _selfUserId != _userId
                       && Data.roomType != RoomType.@private
                       && (Data.status == Status.not_moderated || Data.status == Status.reported && !isMyReport);
            }
        }

        /// <summary>
        /// Compares the message with the room's last seen id. It counts as seen if that id's chunk
        /// is later, or the chunk is the same and the ident is at least as high. Example: with last
        /// seen (5,3), messages (4,9) and (5,3) are seen and (5,4) is not. Once set, _isSeen is
        /// cleared only by Init.
        /// </summary>
        public void updateSeenStatus()
        {
            if (!_isSeen)
            {
                if (ChatHelper.lastSeenMessages.ContainsKey(Data.room_id))
                {
                    MessageID seenId = ChatHelper.lastSeenMessages[Data.room_id];
                    if (seenId.chunk > Data.chunk)
                    {
                        _isSeen = true;
                    }
                    else if (seenId.chunk == Data.chunk && seenId.chunk_ident >= Data.chunk_ident)
                    {
                        _isSeen = true;
                    }
                }
            }

            if (_isSeen)
            {
                stopSeenTask();
            }
            
            updateBackgroundColor();
        }

        /// <summary>
        /// In clan rooms the profile hides the clan and shows the member's rank. In other rooms the
        /// rank is set to none.
        /// </summary>
        private void updateProfileInfo(string userId)
        {
            _profile.rank.gameObject.SetActive(false);

            bool isShowClan = Data.roomType == RoomType.clan;
            _profile.profileShowSettings = new ProfileShowSettings {isShowClan = !isShowClan};
            _profile.update(userId.ToString());
            if (isShowClan)
            {
                ClanMemberRank rank = ClanGOHelper.getRankMyClanMember(userId.ToString());
                // The rank value right after none is shown as none.
                _profile.setRank(rank == ClanMemberRank.none + 1 ? ClanMemberRank.none : rank);
            }
            else
            {
                _profile.setRank(ClanMemberRank.none);
            }
        }

        /// <summary>
        /// Schedules a single seen task while the seen rect, or the whole row if none is assigned,
        /// lies inside the scroll rect. Leaving the viewport cancels the task, so the row must stay
        /// visible for the full two seconds.
        /// </summary>
        private void checkVisibleToMakeSeen()
        {
            if (_isSeen)
            {
                return;
            }

            bool included = false;
            if (_scrollRect != null)
            {
                included = GUIUtils.include(_scrollRect, _seenRect != null ? _seenRect.RectTransform() : Rect);
            }

            if (included)
            {
                if (_seenTask == null)
                {
                    _seenTask = _scheduler.instance
                        .schedule(TimeoutToSeenSec * 1000, _ => seen());
                }
            }
            else
            {
                stopSeenTask();
            }
        }

        /// <summary>
        /// Reports room, chunk and ident to the owner. The background color is only recolored by a
        /// later call to updateSeenStatus.
        /// </summary>
        private void seen()
        {
            _isSeen = true;
            _seenTask = null;

            _onSeen(Data.room_id, Data.chunk, Data.chunk_ident);
        }

        /// <summary>
        /// When safeInstance is null, no removal happens and _seenTask keeps its value.
        /// </summary>
        private void stopSeenTask()
        {
            if (_seenTask != null && _scheduler.safeInstance != null)
            {
                _scheduler.safeInstance.remove(_seenTask);
                _seenTask = null;
            }
        }

        /// <summary>
        /// Requests the banned user's data. Its callback rewrites the service text with the fetched
        /// name and the ban details of whatever message the row holds at that moment.
        /// </summary>
        private void subscribeUserInfo(string userId)
        {
            if (!string.IsNullOrEmpty(userId))
            {
                IUsersLibrary usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
                _userUpdateAction = (user) =>
                {
                    updServicetemText(user.data.name, Data.serviceMessage.banTime, Data.serviceMessage.isPrivate);
                };
                usersLibrary.getUsers(_userUpdateAction, null, false, false, userId);
            }
        }

        /// <summary>
        /// Removes the delegate stored by subscribeUserInfo for that id; empty ids are ignored.
        /// </summary>
        private void unsubscribeUserInfo(string userId)
        {
            if (!string.IsNullOrEmpty(userId))
            {
                IUsersLibrary usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
                usersLibrary.removeRequest(_userUpdateAction, userId);
            }
        }

        /// <summary>
        /// Turns the message widgets back on and undoes the centered, larger-font style set by
        /// setServiceMessage.
        /// </summary>
        private void activateMessageVisual()
        {
            activateMessagItems(true);

            _mainMessage.alignment = TextAnchor.UpperLeft;
            _mainMessage.fontSize = 52;
            _systemMessageParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Registers a GUI timer that keeps _timeText updated from the server time through
        /// TimeFormatter.formatTimeLeft. Nothing is registered when the timer service or the text
        /// is missing.
        /// </summary>
        private void setMessageTimer(DateTime serverDateTime)
        {
            IGUITimer timer = TheGame.ioc.getClass<IGUITimer>();
            if (timer != null && _timeText != null)
            {
                GUITimerSettings settings =
                    GUITimerSettings.fromIncrementDuration(_timeText, serverDateTime, 3600L);
                timer.createUpdateTimer(settings.apply(TimeFormatter.formatTimeLeft, null));
            }
        }

        /// <summary>
        /// Appends a colorized localized note, so "hello" becomes "hello " followed by the colored
        /// moderation note, and flags the row for measuring.
        /// </summary>
        private void setModeratedData(string msg)
        {
            string moderated = msg + " " + GUIUtils.colorize(_localization.instance.localizedOrKey(ModeratedLoc), "06B1E0FF");

            setMessageData(moderated);
            _calculateSize = true;
        }

        /// <summary>
        /// Request rows get a fixed 440 and service rows get 120 for both minimum and preferred
        /// height. A text message with no cached size (0) is measured at render; otherwise its
        /// cached Data.size is reused.
        /// </summary>
        private void calculateELementSize()
        {
            if (Data.messageType == MessageType.request)
            {
                _calculateSize = false;
                _layoutElement.minHeight = RequestHeight;
            }
            else if (Data.messageType == MessageType.service)
            {
                _calculateSize = false;
                _layoutElement.minHeight = SystemMinHeight;
                _layoutElement.preferredHeight = SystemMinHeight;
            }
            else if (Data.size == 0)
            {
                _calculateSize = true;
            }
            else
            {
                _calculateSize = false;
                _layoutElement.minHeight = Data.size;
            }
        }

        /// <summary>
        /// The left layout uses offsets (140,0) and (-208,0), and the right layout uses (208,0) and
        /// (-140,0). Returns false when offsetMin already matches the target, so the caller can
        /// skip re-anchoring the avatar.
        /// </summary>
        private bool backgroundPositionChanged(bool toLeft)
        {
            Vector2 offsetMin = toLeft ? new Vector2(140, 0) :  new Vector2(208, 0);
            
            if (_messageArea.offsetMin == offsetMin)
            {
                return false;
            }

            Vector2 offsetMax = toLeft ? new Vector2(-208, 0) :  new Vector2(-140, 0);

            _messageArea.offsetMin = offsetMin;
            _messageArea.offsetMax = offsetMax;

            return true;
        }

        private void setMessageData(string msg)
        {
            _mainMessage.text = msg;
            // Text messages hide the request label, which only setRequestData shows.
            _requestLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing when requestMessage is null. The donate listener is replaced on each call,
        /// so a click acts on this message's data rather than an earlier one.
        /// </summary>
        private void setRequestData(Message data)
        {
            if (data.requestMessage != null)
            {
                // Fills the main text, which Init hides for requests, with 200 asterisks.
                _mainMessage.text = new String('*', 200);
                _heroAvatar.sprite = data.requestMessage.avatar;
                slider.maxValue = data.requestMessage.goal;
                requestDataUpdate(data.requestMessage);

                _donateBtn.onClick.RemoveAllListeners();
                _donateBtn.onClick.AddListener(() => { onDonateClick(data); });

                _requestLabel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Reuses the right-side layout, hides the message widgets and flags the row for measuring.
        /// The ban user's name comes from the message first and can later be replaced by the
        /// fetched user data.
        /// </summary>
        private void setServiceMessage(ServiceMessage message)
        {
            rightize();
            activateMessagItems(false);

            _mainMessage.alignment = TextAnchor.UpperCenter;
            _mainMessage.fontSize = 60;
            _alreadyReportedGo.gameObject.SetActive(false);
            _calculateSize = true;

            updServicetemText(message.banUserName, Data.serviceMessage.banTime, Data.serviceMessage.isPrivate);
        }

        /// <summary>
        /// `this == null` uses Unity's destroyed-object check, so a user-data callback that arrives
        /// after the row is destroyed does nothing.
        /// </summary>
        private void updServicetemText(string name, string banTime, bool isPrivate)
        {
            if (this == null || this.gameObject == null) return;

            List<string> replacements = new List<string>();

            // Private bans fill {0} with the ban time. Other bans fill {0} with the colored name
            // and {1} with the ban time.
            if(isPrivate)
                replacements.Add(banTime);
            else
            {
                replacements.Add(GUIUtils.colorize( name, "06B1E0FF"));
                replacements.Add(banTime);
            }

            var s = string.Format(_localization.instance.localizedOrKey(Data.serviceMessage.locReason), replacements.ToArray());
            _systemMessage.text = s;
            _systemMessageParent.gameObject.SetActive(true);

            // Centers the text by shifting it left by half its width; for example, a width of 800
            // gives an x of -400.
            _systemMessageRect.anchoredPosition = new Vector2(-1f * (_systemMessage.preferredWidth/2), 0);
            _layoutElement.preferredHeight = SystemMinHeight;
            // Wider text is capped at 1110, shifted by -555, and the row grows to SystemMaxHeight
            // (200).
            if (_systemMessage.preferredWidth > SystemMaxTextWidth)
            {
                _systemMessageLayout.preferredWidth = SystemMaxTextWidth;
                _systemMessageRect.anchoredPosition = new Vector2(-1f * (_systemMessageLayout.preferredWidth /2), 0);
                _layoutElement.minHeight = SystemMaxHeight;
                _layoutElement.preferredHeight = SystemMaxHeight;
            }

            // The parent's height is set to match the wrapped text height, and its width is kept.
            _systemMessageParent.sizeDelta = new Vector2(_systemMessageParent.sizeDelta.x, _systemMessage.preferredHeight);
            _mainMessage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Switches the standard message widgets on or off together: request block, time,
        /// background, avatar and nickname.
        /// </summary>
        private void activateMessagItems(bool isActive)
        {
            _request.gameObject.SetActive(isActive);
            _timeText.gameObject.SetActive(isActive);
            _background.gameObject.SetActive(isActive);
            _avatarBack.gameObject.SetActive(isActive);
            _nickNameGo.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// A goal of 0 shows the loading indicator. Otherwise the slider shows the count minus the
        /// player's own donation, and an overlay sized by the own share marks that part. Example:
        /// goal 10, count 6, own 2 and slider width 500 give a slider value of 4 and an overlay
        /// width of 100.
        /// </summary>
        private void requestDataUpdate(object obj)
        {
            RequestMessage data = (RequestMessage) obj;
            if (data != null)
            {
                if (data.goal == 0)
                {
                    _requestDataObj.SetActive(false);
                    _loading.SetActive(true);
                }
                else
                {
                    _requestDataObj.SetActive(true);
                    _loading.SetActive(false);
                    _counts.text = $"{GUIUtils.formatNumber(data.count, false)}/{GUIUtils.formatNumber(data.goal, false)}";
                    _cardsHave.gameObject.SetActive(!data.isPlayerRequest);
                    if (!data.isPlayerRequest)
                    {
                        _cardsHave.text = String.Format(_localization.instance.localizedOrKey(CardsHaveLoc), data.cardsHave);
                    }
                    slider.value = data.count - data.ownDonate;
                    Vector2 delta = _additionalProgress.rectTransform.sizeDelta;
                    delta.x = _sliderRect.rect.width * (data.goal == 0 ? 1 : (float) data.ownDonate / data.goal);
                    _additionalProgress.rectTransform.sizeDelta = delta;
                }
            }

            // Any open tooltip is hidden because the donate status it described may have changed.
            if (_tooltip != null)
            {
                _tooltip.hide();
            }

            currentDonateStatus = data.donateStatus;
            _donateSprite.sprite = currentDonateStatus == DonateStatus.possible ? GUIConstant.ButtonAction
                : GUIConstant.ButtonLocked;
        }

        /// <summary>
        /// alldonateLimit adds the limit end time and the limit count shown before the timer.
        /// raritydonateLimit passes the count as a format argument. Any other status leaves the
        /// state empty.
        /// </summary>
        private void getToolTipInfo(RequestMessage data)
        {
            tooltipSettings = new Tooltip.Settings(this._donateBtn.gameObject, String.Empty);

            String state = String.Empty;
            object[] injections = null;

            switch (currentDonateStatus)
            {
                case DonateStatus.alldonateLimit:
                    state = DonateLimit;
                    tooltipSettings.timeEnd = data.donateLimitTimeEnd;
                    tooltipSettings.preTimerInjection = data.limitCount.ToString();
                    break;
                
                case DonateStatus.cardOnRequest:
                    state = DonateCardOnRequest;
                    break;
                
                case DonateStatus.haventCard:
                    state = DonateHaventCard;
                    break;
                
                case DonateStatus.raritydonateLimit:
                    state = DonateRarityLimit;
                    injections = new object[] { data.limitCount };
                    break;
            }

            tooltipSettings.state = state;
            tooltipSettings.injections = injections;
        }

        private Tooltip _tooltip;

        /// <summary>
        /// On another player's request, the possible status sends the request id to the owner and
        /// plays the reward animation at the button. Any other status opens a tooltip under this
        /// row. On the player's own request, the request info is shown instead.
        /// </summary>
        private void onDonateClick(Message data)
        {
            if (!isOurMsg)
            {
                // The branch reads the request's status, while the tooltip text is built from
                // currentDonateStatus.
                if (data.requestMessage.donateStatus == DonateStatus.possible)
                {
                    if (_onDonateHero != null)
                    {
                        _onDonateHero(data.requestMessage.id,
                                      (recompense) => { RewardBlender.load().showUI(_donateBtn.transform.position, recompense); });
                    }
                }
                else
                {
                    getToolTipInfo(data.requestMessage);
                    _tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(transform);
                    _tooltip.show(tooltipSettings);
                }
            }
            else if (_onShowInfo != null)
            {
                _onShowInfo(data.requestId);
            }
        }

        /// <summary>
        /// Only text messages react. The tap toggles the copy button, plus either the report button
        /// or, on the player's own unreported message in a clan room with pin rights, the pin
        /// button.
        /// </summary>
        private void onMessageClick()
        {
            if (Data.messageType == MessageType.message)
            {
                _copyBtn.gameObject.SetActive(!_copyBtn.gameObject.activeSelf);

                if (canClickReportButton)
                {
                    _reportBtn.gameObject.SetActive(!_reportBtn.gameObject.activeSelf);
                }
                else if (_selfUserId == _userId)
                {
                    if (Data.status == Status.not_moderated || Data.status == Status.moderated)
                    {
                        if (_roomType == RoomType.clan && ClanGOHelper.PlayerRights.canPinnedMessage)
                        {
                            _pinnedBtn.gameObject.SetActive(!_pinnedBtn.gameObject.activeSelf);
                        }
                    }
                }
              
                // The context is reported as active while the copy button is visible, and cleared
                // otherwise.
                if ((_onActivateContext != null) && _copyBtn.gameObject.activeSelf)
                {
                    _onActivateContext(Data.chunk, Data.chunk_ident);
                }
                else
                {
                    _onActivateContext(-1, -1);
                }
            }
        }

        /// <summary>
        /// Copies Data.message, which never includes the moderation note added only to the
        /// displayed text, then closes the menu.
        /// </summary>
        private void onCopyClick()
        {
            string text = Data.message;
            UniPasteBoard.SetClipBoardString(text);

            _onActivateContext(-1, -1);
            closeSubMenu();
        }

        /// <summary>
        /// Sends the message ids to the owner, then clears the context and closes the submenu.
        /// </summary>
        private void pinnedMessage()
        {
            if (_onPinned != null)
            {
                _onPinned(Data.chunk, Data.chunk_ident);
            }

            _onActivateContext(-1, -1);
            closeSubMenu();
        }

        /// <summary>
        /// The report button is required, while copy and pin are null-checked.
        /// </summary>
        public void closeSubMenu()
        {
            _reportBtn.gameObject.SetActive(false);

            if (_copyBtn != null)
            {
                _copyBtn.gameObject.SetActive(false);
            }
            
            if (_pinnedBtn != null)
            {
                _pinnedBtn.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Without report rights, a limit tooltip is shown. Otherwise the report conditions are
        /// checked again at click time before the owner is notified.
        /// </summary>
        private void onReportClick()
        {
            if (_canReport)
            {
                if (canClickReportButton)
                {
                    _onActivateContext(-1, -1);
                    closeSubMenu();
                    if (_onMessageReport != null)
                    {
                        _onMessageReport(Data.chunk, Data.chunk_ident);
                    }
                }
            }
            else
            {
                Tooltip.show("report_limit", _reportTooltipAnchor);
            }
        }
    }
}
