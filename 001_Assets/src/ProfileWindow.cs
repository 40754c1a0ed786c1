/*
 * Drives the profile dialog as an IProfileView: a caller pushes data in through setters and set
 * methods, and the window raises its events when the player clicks. Awake hides the template
 * objects, builds one filter button per Tab value, wires the click handlers and hides the default
 * elements until dataReceived shows them again. A tab choice leaves through filterChange as
 * onTabChanged, and showTab then toggles the five per-tab containers. Stat panels and rows are
 * cloned from templates into those containers. Invite and leave state is kept in fields that the
 * click handlers read later.
 */
using System;
using System.Collections.Generic;

using StringInject;

using Core;

using Data.GameObjects.Clan;

using Platform;

using GameGUI.Panels.Transition;
using GameGUI.Windows.Clan;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Battle;

using GameGUI.Windows.Chat;
using TMPro;
using Common;


namespace GameGUI.Windows.Profile
{
    public class ProfileWindow : GUIDialog, IProfileView
    {
        [SerializeField] Text _level;
        [SerializeField] GameObject _levelGO;
        [SerializeField] Text _profileName;
        [SerializeField] Image _avatar;
        [SerializeField] ProfileChart _chart;
        /// <summary>
        /// Template for a stats panel, hidden in Awake and cloned by createStatsPanel; the Stat
        /// found inside it is the default row template.
        /// </summary>
        [SerializeField] Transform _statContainerPrefab;
        [SerializeField] Image _mainProgress;
        /// <summary>
        /// Template for one segment of the main progress bar, duplicated once per region by
        /// setMainProgress.
        /// </summary>
        [SerializeField] LayoutElement _mainProgressPart;
        [SerializeField] Text _mainProgressText;
        [SerializeField] Text _topClanName;
        [SerializeField] TextMeshProUGUI _score;
        [SerializeField] Button _ratingIcon;
        [SerializeField] Text _bunText;
        [SerializeField] Button _bunReasonButton;
        [SerializeField] ClanInfoView _clanInfoView;
        [SerializeField] Text _clanName;
        [SerializeField] ClanIconItem _clanAvatar;
        [SerializeField] Image _clanCountry;
        [SerializeField] Text _clanCountryText;
        [SerializeField] GameObject _defaultImg;
        [SerializeField] GameObject _generalContainer;
        [SerializeField] GameObject _pveContainer;
        [SerializeField] GameObject _pvpContainer;
        [SerializeField] GameObject _clanContainer;
        [SerializeField] GameObject _shipContainer;
        [SerializeField] ButtonExtended _leaveButton;
        [SerializeField] Image _leaveButtonImg;
        [SerializeField] ButtonExtended _editButton;
        [SerializeField] ButtonExtended _inviteButton;
        [SerializeField] Image _inviteButtonImg;
        [SerializeField] ButtonExtended _lookAtShipButton;
        [SerializeField] Image _lookAtShipButtonImg;
        [SerializeField] ButtonExtended _privateChatButton;
        [SerializeField] Image _privateChatButtonImg;
        [SerializeField] Text _privateChatButtonText;
        [SerializeField] Transform _statImagesContainer;
        [SerializeField] GUILocalized _localized;
        [SerializeField] ButtonExtended _filterButton;
        [SerializeField] Text _filterLabel;
        [SerializeField] GameObject _filterContent;
        [SerializeField] TransitionSubbutton _filterButtonItemFrefab;
        [SerializeField] GameObject _contentGO;
        [SerializeField] GameObject _buttonsGO;

        /// <summary>
        /// Owns the live countdown written into _bunText; setBunStatus removes any earlier timer
        /// before it creates a new one.
        /// </summary>
        readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        public event Action<Tab> onTabChanged;
        public event Action onOpenPortraits;

        public event Action onClanLeave;
        public event Action onInviteToClan;
        public event Action onLookAtShip;
        public event Action onOpenPrivateChat;
        public event Action onUnblockPrivateChat;



        public int level
        {
            set { _level.text = value.ToString(); }
        }

        public string profileName
        {
            set { _profileName.text = value; }
        }

        /// <summary>
        /// Falls back to "ava_default_1" when no sprite matches the given name.
        /// </summary>
        public string profileAvatarImage
        {
            set
            {
                Sprite avatar = GUIConstant.getAvatar(value);
                if (avatar == null)
                    avatar = GUIConstant.getAvatar("ava_default_1");
                _avatar.sprite = avatar;
            }
        }


        public bool editButton { set { _editButton.gameObject.SetActive(value); } }
        public bool leaveButton { set { _leaveButton.gameObject.SetActive(value); } }
        public bool lookAtShipButton { set { _lookAtShipButton.gameObject.SetActive(value); } }
        public bool privateChatButton { set { _privateChatButton.gameObject.SetActive(value); } }

        public bool chartActive { set { _chart.gameObject.SetActive(value); } }

        /// <summary>
        /// Only forwards to IGameEffects; the leave handler sets it to true, and nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool blockInput
        {
            set
            {
                if (value)
                    TheGame.ioc.getClass<IGameEffects>(false).blockInput();
                else
                    TheGame.ioc.getClass<IGameEffects>(false).unblockInput();
            }
        }

        public int playerScore
        {
            set { _score.text = GUIUtils.formatNumber(value); }
        }

        /// <summary>
        /// One entry per Tab value, filled in Awake; a duplicate key would overwrite the earlier
        /// button.
        /// </summary>
        Dictionary<Tab, TransitionSubbutton> _filterButtons = new Dictionary<Tab, TransitionSubbutton>();

        Stat _statPrefab;
        /// <summary>
        /// Icon templates, including inactive ones, that addStat matches to a stat by image name.
        /// </summary>
        Image[] _statImages;


        protected override void Awake()
        {
            base.Awake();
            Utils.executeForAll(_mainProgress.GetComponentsInChildren<Image>(), image => image.color = GUIConstant.ColorAction);
            _statPrefab = _statContainerPrefab.GetComponentInChildren<Stat>(true);

            // Templates stay hidden so that only their clones appear.
            _statContainerPrefab.gameObject.SetActive(false);
            _statPrefab.gameObject.SetActive(false);
            _mainProgressPart.gameObject.SetActive(false);

            _filterButton.onClick.AddListener(() => _filterContent.SetActive(!_filterContent.activeSelf));

            // Enum.GetValues returns a Tab[] here, so the cast succeeds and every Tab value gets a
            // filter button.
            var enumTabs = Enum.GetValues(typeof(Tab)) as Tab[];


            for (int i = 0; i < enumTabs.Length; i++)
                createFilterButton(enumTabs[i]);


            _editButton.onClick.RemoveAllListeners();
            _editButton.onClick.AddListener(() => onOpenPortraits());

            _leaveButton.onClick.RemoveAllListeners();
            // _canLeave is false until refreshLeaveBtn runs, so before that, or while in war, a
            // click shows the "clan_in_war" tooltip. Input is blocked only when a listener exists
            // to raise onClanLeave.
            _leaveButton.onClick.AddListener(() =>
            {
                if (_canLeave)
                {
                    if(onClanLeave != null)
                    {
                        blockInput = true;
                        onClanLeave();
                    }
                }
                else
                {
                    Tooltip.show("clan_in_war", _leaveButton);
                }    
            });

            if(_ratingIcon != null)
                _ratingIcon.onClick.AddListener(() => Tooltip.show("player_rating", _ratingIcon));

            _inviteButton.onClick.RemoveAllListeners();
            // For canInvite, the event is raised and the state moves to alreadyInvited;
            // setInviteClan then swaps the sprite, so a second click shows a tooltip instead of
            // inviting again. A none state has no case and does nothing.
            _inviteButton.onClick.AddListener(() =>
            {
                switch (_inviteState)
                {
                    case InviteReason.canInvite:
                        if(onInviteToClan != null)
                        {
                            onInviteToClan();
                            _inviteState = InviteReason.alreadyInvited;
                            setInviteClan(_inviteState);
                        }
                        break;
                    case InviteReason.clanFull:
                        Tooltip.show(_inviteState.getToolTipKey(), _inviteButton);
                        break;
                    case InviteReason.alreadyInvited:
                        Tooltip.show(_inviteState.getToolTipKey(), _inviteButton);
                        break;
                    case InviteReason.clanInWar:
                        Tooltip.show(_inviteState.getToolTipKey(), _inviteButton);
                        break;
                    // The required invite level from the player's clan settings goes into the
                    // tooltip as an injection.
                    case InviteReason.youngUser:
                        Tooltip.Settings settings = new Tooltip.Settings(_inviteButton.gameObject, _inviteState.getToolTipKey(),
                            null, ClanGOHelper.playerClanData.settings.req_level_invite);
                        var tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(transform);
                        tooltip.show(settings);
                        break;
                }
            });

            _statImages = _statImagesContainer.GetComponentsInChildren<Image>(true);
            Utils.executeForAll(_statImages, image => image.color = GUIConstant.ColorAttention);

            // Header, content and buttons stay hidden until dataReceived.
            changeDefaultElementsActive(false);
        }

        bool _canLeave;

        public void dataReceived()
        {
            changeDefaultElementsActive(true);
        }

        /// <summary>
        /// Both paths reset the name to "...", so a profileName set before dataReceived is
        /// overwritten; set the name afterwards.
        /// </summary>
        void changeDefaultElementsActive(bool value)
        {
            _levelGO.SetActive(value);
            _topClanName.gameObject.SetActive(value);
            _profileName.text = "...";
            _ratingIcon.gameObject.SetActive(value);
            _score.gameObject.SetActive(value);
            _bunText.gameObject.SetActive(value);
            _contentGO.SetActive(value);
            _buttonsGO.SetActive(value);
        }

        /// <summary>
        /// The chart replays its appear animation each time the window is enabled.
        /// </summary>
        void OnEnable()
        {
            _chart.animateAppear();
        }

        /// <summary>
        /// The label uses the same localization key as the tab's filter button. A Tab value outside
        /// the five known ones leaves every container hidden.
        /// </summary>
        public void showTab(Tab tab)
        {
            _filterLabel.text = _localized.localized(getFilterLocalization(tab));

            _generalContainer.SetActive(tab == Tab.General);
            _pveContainer.SetActive(tab == Tab.PvE);
            _pvpContainer.SetActive(tab == Tab.PvP);
            _clanContainer.SetActive(tab == Tab.Clan);
            _shipContainer.SetActive(tab == Tab.Defenders_Ship);
        }


        /// <summary>
        /// Splits a fixed 1872-unit width evenly among the regions, and each cloned part's mask is
        /// pulled in from the right by the unfilled share. For example, with 4 regions each part is
        /// 468 wide, and a region of 0.25 gives offsetMax.x = -351, so a quarter shows. Each call
        /// adds new parts next to any from earlier calls.
        /// </summary>
        public void setMainProgress(float mainProgressNormalized, List<float> regions)
        {
            int cnt = regions.Count;
            float partWidth = 1872f / cnt;
            for (int i = 0; i < cnt; i++)
            {
                var part = GUIUtils.dupe(_mainProgressPart);
                var mask = part.gameObject.findChildRecursive<Image>("Part").rectTransform;
                mask.offsetMax = new Vector2(-partWidth * (1f - regions[i]), mask.offsetMax.y);

				// The last part hides its Breaker, so no divider is drawn after the final segment.
				if (i == cnt - 1)
				{
					var breaker = part.gameObject.findChildRecursive<Image>("Breaker");
					if(breaker != null)
						breaker.gameObject.SetActive(false);						
				}

                part.gameObject.SetActive(true);
            }
            _mainProgressText.text = Utils.floatToPercentString(mainProgressNormalized);
            // Moving the text to the last sibling draws it above the freshly added parts.
            _mainProgressText.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Writes over the league, country text and flag that setDefaultBottomData sets, so call it
        /// after revisibleClanItems, or the clan's values are replaced by the defaults.
        /// </summary>
        public void setClanData(string clanId, string clanName, string clanAvatar, string clanCountry, bool clanInWar, string league)
        {
            _clanInfoView.update(clanId, clanName, clanAvatar, -1, false);
            _clanInfoView.setLeagueInfo(league);

            // The bracketed name is only shown once dataReceived activates _topClanName;
            // revisibleClanItems hides it.
            _topClanName.text = "[" + clanName + "]";

            _clanCountryText.text = _localized.localized(string.Format("dialog/clan_profile/country/{0}", clanCountry));
            _clanCountry.sprite = _clanHelper.instance.getFlagSprite(clanCountry);

            _defaultImg.SetActive(false);

            refreshLeaveBtn(clanInWar);
        }


        /// <summary>
        /// The leave button ends up visible only when the person is in a clan and the edit button
        /// is already active, so editButton must be set before this call.
        /// </summary>
        public void revisibleClanItems(bool isMe, bool personInClan)
        {
            leaveButton = personInClan;
            _clanAvatar.gameObject.SetActive(personInClan);
            _clanInfoView.decorAvatar.gameObject.SetActive(personInClan);
            _defaultImg.SetActive(!personInClan);
            _topClanName.gameObject.SetActive(false);

            setDefaultBottomData(isMe);

            if (!_editButton.gameObject.activeSelf)
                leaveButton = false;
        }

        InviteReason _inviteState;


        /// <summary>
        /// none hides the button entirely. Only canInvite gets the info sprite; every other reason
        /// gets the locked sprite, and its click shows that reason's tooltip.
        /// </summary>
        public void setInviteClan(InviteReason inivteReason)
        {

            _inviteButton.gameObject.SetActive(inivteReason != InviteReason.none);
            _inviteState = inivteReason;
            _inviteButtonImg.sprite =  _inviteState == InviteReason.canInvite ? GUIConstant.ButtonInfo : GUIConstant.ButtonLocked;
        }

        /// <summary>
        /// Stores the flag that the leave click handler checks and shows the locked sprite while at
        /// war.
        /// </summary>
        public void refreshLeaveBtn(bool inWar)
        {
            _canLeave = !inWar;
            _leaveButtonImg.sprite = inWar ? GUIConstant.ButtonLocked : GUIConstant.ButtonWarning;
        }

        /// <summary>
        /// Tabs without a button are ignored.
        /// </summary>
        public void disableTabButton(Tab tab)
        {
            if (_filterButtons.ContainsKey(tab))
                _filterButtons[tab].gameObject.SetActive(false);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException through statTabContainer for a Tab outside the five
        /// known containers.
        /// </summary>
        public Transform createStatsPanel(Tab tab)
        {
            var container = GUIUtils.dupe(_statContainerPrefab);
            container.SetParent(statTabContainer(tab));
            container.gameObject.SetActive(true);

            return container;
        }

        public Stat addStat(Transform parent, string stat)
        {
            var result = addStat(parent, stat, _statPrefab);
            return result;
        }
        /// <summary>
        /// Searches every Stat under the window, inactive templates included, and uses the first
        /// whose GameObject name equals statTemplateName.
        /// </summary>
        public Stat addStat(Transform parent, string stat, string statTemplateName)
        {
            var prefabs = GetComponentsInChildren<Stat>(true).ToList();
            var statTemplatePrefab = prefabs.Find(e => e.gameObject.name == statTemplateName);
            var result = addStat(parent, stat, statTemplatePrefab);
            return result;
        }


        /// <summary>
        /// The icon passed to init is the first stat image whose name equals the stat key.
        /// </summary>
        Stat addStat(Transform parent, string stat, Stat prefab)
        {
            var item = GUIUtils.dupe(prefab);
            item.transform.SetParent(parent);
            item.gameObject.SetActive(true);
            item.init(stat, _statImages.find(image => image.name == stat));

            return item;
        }

        public void showChart(List<Chart> parts)
        {
            _chart.show(parts);
            _chart.animateAppear();
        }

        /// <summary>
        /// Listeners are cleared first, so a handler from the previous state never fires. Avalible
        /// raises onOpenPrivateChat, Blocked raises onUnblockPrivateChat, and any other visible
        /// state shows a tooltip keyed by unavalibleReason.
        /// </summary>
        public void setPrivateChatButtonState(ButtonState state, string unavalibleReason, long? timerInjection)
        {
            _privateChatButton.onClick.RemoveAllListeners();
            privateChatButton = state != ButtonState.Invisible;
            // Checks the object that was just activated or deactivated; Invisible leaves it hidden
            // and returns with no listener attached.
            if (!_privateChatButton.gameObject.activeSelf)
                return;

            Action onPrivateButtonClickAction = null;
            if (state == ButtonState.Avalible)
            {
                onPrivateButtonClickAction = () =>
                {
                    if (onOpenPrivateChat != null)
                        onOpenPrivateChat();
                };
            }
            else if (state == ButtonState.Blocked)
            {
                onPrivateButtonClickAction = () =>
                {
                    if (onUnblockPrivateChat != null)
                        onUnblockPrivateChat();
                };
            }
            else
            {
                onPrivateButtonClickAction = () =>
                {
                    var settings = new Tooltip.Settings(_privateChatButton.gameObject, unavalibleReason);
                    // A room-limit reason injects the private-room limit, and a level reason
                    // injects the required chat level.
                    if(ProfileModel.isChatBlockReasonRoomCountLimit(unavalibleReason))
                    {
                        settings.injections = new object[] { ChatHelper.chatData.limit_private_room };
                    }
                    else if (ProfileModel.isChatBlockReasonLevelReason(unavalibleReason))
                    {
                        settings.injections = new object[] { ChatHelper.chatData.req_level };
                    }
                    else if (unavalibleReason == "you_on_blacklist")
                    {
                        settings.timeEnd = timerInjection;
                        settings.timerFormat = span => 
                        {
                            if (span.TotalDays >= 1)
                                return Common.TimeFormatter.formatTimeOneWord(span);
                            else
                                return Common.TimeFormatter.formatTimeLong(span);
                        };
                    }

                    var tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(_privateChatButton.transform);
                    tooltip.show(settings);
                };
            }

            if (onPrivateButtonClickAction != null)
            {
                _privateChatButton.onClick.AddListener(() =>
                {
                    onPrivateButtonClickAction();
                });               
            }

            localization.translate(state, _privateChatButtonText);
            // Only Unavalible gets the locked sprite; Blocked keeps the action sprite.
            _privateChatButtonImg.sprite = state == ButtonState.Unavalible ? GUIConstant.ButtonLocked : GUIConstant.ButtonAction;
        }

        /// <summary>
        /// Avalible raises onLookAtShip. Any other visible state shows a requirements tooltip whose
        /// level is read from the tech_tree_lock requirements at click time. The sprite is the
        /// action sprite only for Avalible.
        /// </summary>
        public void setOpenShipButtonState(ButtonState state)
        {
            _lookAtShipButton.onClick.RemoveAllListeners();
            lookAtShipButton = state != ButtonState.Invisible;
            if (!_lookAtShipButton.gameObject.activeSelf)
                return;

            Action onLookAtShipButtonClickAction = null;
            if(state == ButtonState.Avalible)
            {
                onLookAtShipButtonClickAction = () =>
                {
                    if (onLookAtShip != null)
                        onLookAtShip();
                };
            }
            else
            {
                onLookAtShipButtonClickAction = () =>
                {
                    var settings = new Tooltip.Settings(_lookAtShipButton.gameObject, "transition_requirements", "ship", 
                        Game.Requirements.RequirementsHelper.level(TheGame.ioc.getClass<Game.Quest.IQuestLibrary>(false).requirements(Game.Quest.GlobalFlags.tech_tree_lock)));
                    var tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(_lookAtShipButton.transform);
                    tooltip.show(settings);
                };
            }

            if (onLookAtShipButtonClickAction != null)
            {
                _lookAtShipButton.onClick.AddListener(() => 
                {
                    onLookAtShipButtonClickAction();
                });
            }

            _lookAtShipButtonImg.sprite = state == ButtonState.Avalible ? GUIConstant.ButtonAction : GUIConstant.ButtonLocked;
        }

        readonly LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();
        readonly LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();
        /// <summary>
        /// Resets the reason listener, visibility and any running countdown, and then fills the
        /// text only for a ban with info. Permanent bans use "banned_permanent". A future expiry
        /// shows static text when at least a day remains; for example, 3600 seconds left gives a
        /// live timer of 3600 seconds. An expiry of 0 or in the past leaves the text as it was.
        /// </summary>
        public void setBunStatus(bool bunned, Data.GameObjects.BanProfileInfo banInfo)
        {
            _bunReasonButton.onClick.RemoveAllListeners();
            _bunText.gameObject.SetActive(bunned);
            // Removing the old timer stops an earlier countdown from overwriting the new text.
            _guiTimer.instance.tryRemoveTimer(_bunText);

            if (bunned && banInfo != null)
            {
                if (banInfo.is_permanent)
                {
                    _localized.translate("banned_permanent", _bunText);
                }
                else
                {
                    if (banInfo.expired_at > 0 && _serverTime.instance.nowTimestamp < banInfo.expired_at)
                    {
                        var timeEnd = banInfo.expired_at.unixTimeStampToDateTime() - _serverTime.instance.now;
                        if (timeEnd.TotalDays >= 1)
                            _localized.translate("banned_temporary", _bunText).format(Common.TimeFormatter.formatTimeOneWord(timeEnd));
                        else
                        {
                            _guiTimer.instance.createUpdateTimer(
                                GUITimerSettings.fromDuration(_bunText, (long)timeEnd.TotalSeconds).apply(
                                        span => string.Format(_localized.localized("banned_temporary", _bunText), Common.TimeFormatter.formatTimeShortTimer(span)))
                                );
                        }
                    }
                }

                // The reason key falls back to "ban_reason_cheat" when the reason is empty.
                _bunReasonButton.onClick.AddListener(() =>
                {
                    var key = string.Format("ban_reason_{0}", (banInfo != null && !string.IsNullOrEmpty(banInfo.reason)) ? banInfo.reason : "cheat");
                    var settings = new Tooltip.Settings(_bunText.gameObject, key);
                    var tooltip = TheGame.ioc.getClass<IGUILoader>(false).loadPanel<Tooltip>(_bunText.transform);
                    tooltip.show(settings);
                });
            }
        }

        /// <summary>
        /// Fills the clan area with "no clan" defaults. Another player's profile, an empty region
        /// or one not in ClanCountries falls back to "WW". For another player, the country line
        /// repeats the no-clan label while the flag shows "WW".
        /// </summary>
        void setDefaultBottomData(bool isMe)
        {
            var labelNoClan = _localized.localized("dialog/profile/no_clan");
            _clanName.text = labelNoClan;

            string region = PhoneUtility.getRegion();
            var clanCountries = TheGame.ioc.instantiateWithDependencies<ClanCountries>();
            if (!isMe || string.IsNullOrEmpty(region) || !clanCountries.countries.Contains(region))
                region = "WW";

            _clanInfoView.setLeagueInfo(string.Empty);
            _clanInfoView.initEmptyClanName = false;
            _clanCountryText.text = isMe ? _localized.localized(string.Format("dialog/clan_profile/country/{0}", region)) : labelNoClan;
            _clanCountry.sprite = _clanHelper.instance.getFlagSprite(region);

        }

        /// <summary>
        /// Maps each known tab to its stats container and throws for any other value.
        /// </summary>
        Transform statTabContainer(Tab tab)
        {
            switch (tab)
            {
                case Tab.General:
                    return _generalContainer.transform;
                case Tab.PvE:
                    return _pveContainer.transform;
                case Tab.PvP:
                    return _pvpContainer.transform;
                case Tab.Clan:
                    return _clanContainer.transform;
                case Tab.Defenders_Ship:
                    return _shipContainer.transform;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only closes the dropdown and raises onTabChanged; the containers switch when showTab is
        /// called.
        /// </summary>
        public void filterChange(Tab index)
        {
            _filterContent.SetActive(false);
            if (onTabChanged != null)
                onTabChanged(index);
        }


        void createFilterButton(Tab tab)
        {
            var btn = GUIUtils.dupe(_filterButtonItemFrefab);
            btn.gameObject.SetActive(true);
            initFilterButton(btn, tab);
            _filterButtons[tab] = btn;
        }

        /// <summary>
        /// The lambda captures this call's tab, so each button reports its own tab.
        /// </summary>
        void initFilterButton(TransitionSubbutton btn, Tab tab)
        {

            btn.translate(_localized, getFilterLocalization(tab));
            btn.button.onClick.AddListener(() => filterChange(tab));
            btn.changeSelected(false);
            btn.initMonoChromeEffect();
        }

        /// <summary>
        /// The enum name is lowercased, so Tab.Defenders_Ship gives
        /// "dialog/profile/tab/defenders_ship".
        /// </summary>
        string getFilterLocalization(Tab tab)
        {
            return string.Format("dialog/profile/tab/{0}", tab.ToString().ToLower());
        }
    }
}
