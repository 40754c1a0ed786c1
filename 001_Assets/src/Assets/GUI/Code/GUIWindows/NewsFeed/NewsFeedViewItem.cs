/*
 * Renders one news feed card in a carousel. Init reads the wrapped event and its optional
 * settings, then sets the card's frame colour, title, image or leader view, description, buttons,
 * reward panels, expiry timer and requirement rows. It also greys the card once its reward has
 * been taken. The owning INewsFeedView, given through setOwner, supplies clan info, offer data and
 * per-subtype requirements to Init and receives the claim and open clicks, so setOwner must run
 * before Init. A card is reused by calling Init again, which first drops its old timer and
 * requirement rows.
 */
using Common;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.Quest;
using Game.Store;
using GameGUI.Other;
using StringInject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI.Windows.NewsFeed
{
    public class NewsFeedViewItem : GUIView, ICarouselItem<NewsFeedInfoWrapper>
    {
        #region Unity editor fields

        [SerializeField]
        private TextMeshProUGUI _title;
        [SerializeField]
        private TextMeshProUGUI _doneTitle;

        [SerializeField]
        private RectTransform _headRect;

        [SerializeField]
        private Image _headBackImg;
        [SerializeField]
        private Image _frame;
        [SerializeField]
        private Grayscaler _grayScaler;

        [SerializeField]
        private Image _image;

		[SerializeField]
		private ProfileView _userView;
        [SerializeField]
        private Button _powerUserIcon;

        [SerializeField]
        private ClanInfoView _clanView;
        [SerializeField]
        private TextMeshProUGUI _clanPower;
        [SerializeField]
        private Button _powerClanIcon;

        [SerializeField]
        private Text _description;
        [SerializeField]
        private RewardPanel _additionalRewards;

        [SerializeField]
        private RequirementTextDone _requirementItemPrefab;

        [SerializeField]
        private ButtonExtended _claimBtn;
        [SerializeField]
        private ButtonExtended _showBtn;
        [SerializeField]
        private ButtonExtended _moreInfoBtn;

        [SerializeField]
        private RewardPanel _rewards;

        [SerializeField]
        private Text _timerText;

        #endregion

        #region GUIView

        /// <summary>
        /// Clearing the listeners first leaves a single tooltip handler on each power icon, even if
        /// the prefab already had one.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _powerUserIcon.onClick.RemoveAllListeners();
			_powerUserIcon.onClick.AddListener(() => {
                Tooltip.show("collection_power", _powerUserIcon);
			});

            _powerClanIcon.onClick.RemoveAllListeners();
            _powerClanIcon.onClick.AddListener(() => {
                Tooltip.show("clan_collection_power", _powerClanIcon);
            });
        }

        /// <summary>
        /// Restarts the one-frame-delayed title layout refresh each time the card is enabled, for
        /// example when the carousel shows it again.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(updateTitleGroup());
        }

        #endregion

        #region Injections

        /// <summary>
        /// Each injection is resolved through its instance property when the code reads it, not
        /// when the card is built.
        /// </summary>
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
        private readonly LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();
        private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();

        #endregion

        #region Fields

        /// <summary>
        /// Set by setOwner. Init reads it for clan info, offer data and requirements, so it must
        /// not be null by then.
        /// </summary>
        private INewsFeedView _owner;

        /// <summary>
        /// Rows spawned by the last updateRequirements call, destroyed at the start of the next
        /// one.
        /// </summary>
        private List<GameObject> _requirementsObjects = new List<GameObject>();

        #endregion

        #region Properties

        private Color announcementColor
        {
            get { return GUIConstant.settings.rarityColors(GOHeroRarity.rare).experienceBarFillColor; }
        }

        private Color newsColor
        {
            get { return GUIConstant.settings.primaryColors.info; }
        }

        private Color warningColor
        {
            get { return GUIConstant.settings.primaryColors.warning; }
        }

        private Color winColor
        {
            get { return GUIConstant.settings.rarityColors(GOHeroRarity.legendary).rarityBackColor; }
        }

        private Color rewardColor
        {
            get { return GUIConstant.settings.primaryColors.action; }
        }

        /// <summary>
        /// The window uses this position as the start point of the reward animation in showClaim.
        /// </summary>
        public Transform claimTransform
        {
            get { return _claimBtn.transform; }
        }

        #endregion

        #region ICarouselItem<NewsFeedInfoWrapper>

        public NewsFeedInfoWrapper Data { get; set; }

        public RectTransform Rect { get { return transform as RectTransform; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Repopulates every part of the card from data. updateImage must run before the
        /// description check, which reads the image's active state.
        /// </summary>
        public void Init(NewsFeedInfoWrapper data)
	    {
            Data = data;
            var info = Data.info;
            var subtype = info.getSubtype();
            var gonType = info.getType();

            var color = getColor(gonType, subtype);
            _frame.color = color;
            _headBackImg.color = color;

			// True when the entry has a reward that can no longer be claimed, meaning it was
			// already taken. The done title and the greyscale depend on it only for reward-type
			// news, but the reward panels get it for any type.
			var isDone = info.hasReward && !info.isRewardClaimable;

            // Title precedence: the localized settings title, then the raw subtype string, then
            // the raw type string.
            if (Data.settings != null && !string.IsNullOrEmpty(Data.settings.title_l10n))
            {
                _title.text = localization.localized(Data.settings.title_l10n);
            }
            else
            {
                _title.text = info.subtype ?? info.type;
            }
            _doneTitle.gameObject.SetActive(isDone && gonType == GONewsType.reward);

            // Resizes the header to the new title text and rebuilds its layout group so the
            // background fits.
            if (_headRect != null && _title != null)
            {
                var layout = _title.transform.parent.GetComponent<HorizontalLayoutGroup>();
                GUIUtils.updateTitleSize(_headRect, layout, 0);
                GUIUtils.updateLayout(layout);
            }

			updateImage(info);

            // The description appears only alongside the plain image, so user and clan
            // leader-change cards show none.
            _description.gameObject.SetActive(_image.gameObject.activeSelf);
			if (_description.gameObject.activeSelf)
            {
			    updateDescription(info, subtype);
            }

            // isShowable sets showMoreInfo for patchnote, vita_news and direct_message. A showable
            // card therefore shows exactly one of the two open buttons.
            var showMoreInfo = false;
			var showable = isShowable(info, ref showMoreInfo);
            _showBtn.gameObject.SetActive(showable && !showMoreInfo);
            _moreInfoBtn.gameObject.SetActive(showable && showMoreInfo);

            RecompenseHelper reward_info = null;
            if (info.hasReward)
            {
                // Mercenary and direct_message rewards are shown as sent. Every other reward goes
                // through BonusesHelper.addBonuses first.
                reward_info = subtype == GONewsSubtype.mercenary || subtype == GONewsSubtype.direct_message ? info.data.reward_info : BonusesHelper.addBonuses(info.data.reward_info, false);
                _additionalRewards.ItemNameFrmt = RewardPanel.ItemNameFormat.Count;
			}
			else if (subtype == GONewsSubtype.booster_unopen)
			{
				// An unopened booster is presented as a single inventory item of its booster_id.
				// isShowable returns true for this subtype, so the claim button stays hidden.
				reward_info = new RecompenseHelper()
				{
					inventory = new Dictionary<string, int>()
					{
						{ Data.info.data.booster_id, 1 }
					}
				};
                _additionalRewards.ItemNameFrmt = RewardPanel.ItemNameFormat.XCountName;
            }

            if (reward_info != null)
            {
                updateRewards(reward_info, isDone);
                // Claiming is offered only on cards that cannot be opened and whose reward is
                // still claimable. Showable cards are handled through the show or more-info
                // buttons instead.
                _claimBtn.gameObject.SetActive(!showable && info.isRewardClaimable);
            }
            else
            {
                _rewards.gameObject.SetActive(false);
                _additionalRewards.gameObject.SetActive(false);
                _claimBtn.gameObject.SetActive(false);
            }
            // The timer is refreshed even without rewards, so a reused card never keeps an earlier
            // entry's countdown.
            updateTimer(info);

            updateRequirements(info);

            // Only claimed reward-type cards are greyed out. Every other card is explicitly reset
            // to colour, which matters when a card is reused.
            _grayScaler.setGrayscaleMode(isDone && gonType == GONewsType.reward, true, true);
        }

	    /// <summary>
	    /// Existing listeners are removed so re-owning a card never dispatches twice. A null owner
	    /// leaves all three buttons without handlers. The lambdas read Data when clicked, so they
	    /// always report the entry from the latest Init.
	    /// </summary>
	    public void setOwner(INewsFeedView owner)
	    {
	        _owner = owner;
            _claimBtn.onClick.RemoveAllListeners();
            _showBtn.onClick.RemoveAllListeners();
            _moreInfoBtn.onClick.RemoveAllListeners();
            if (_owner != null)
            {
                _claimBtn.onClick.AddListener(() =>
                {
                    // Hiding the button before notifying the owner stops a second claim click
                    // while the claim is being processed.
                    _claimBtn.gameObject.SetActive(false);
                    _owner.onClaimButtonClick(Data);
                    
                });
                _showBtn.onClick.AddListener(() => _owner.onOpenButtonClick(Data));
                _moreInfoBtn.onClick.AddListener(() => _owner.onOpenButtonClick(Data));
            }
	    }

        public void Clear()
        {
        }

        public void Dispose()
        {
        }

        #endregion

	    #region Private

        /// <summary>
        /// Any timer already bound to _timerText is removed first, so a reused card never runs two
        /// at once. A positive value is used as the stop moment and counted down with
        /// TimeFormatter.formatTimeLong, and the text hides when the countdown ends. Zero or a
        /// negative value just hides the text.
        /// </summary>
        private void updateTimer(long timerMoment)
	    {
            _guiTimer.instance.tryRemoveTimer(_timerText);
            if (timerMoment > 0)
	        {
	            _timerText.gameObject.SetActive(true);
                _guiTimer.instance.createUpdateTimer(GUITimerSettings
                    .fromStop(_timerText, timerMoment)
                    .apply(time => string.Format("{0}", TimeFormatter.formatTimeLong(time)), () =>
                    {
                        _timerText.gameObject.SetActive(false);
                    }));
	        }
	        else
	        {
	            _timerText.gameObject.SetActive(false);
	        }
	    }

	    /// <summary>
	    /// Decides whether the card gets an open button. It returns false for unknown subtypes and
	    /// sets showMoreInfo only for the message-style subtypes.
	    /// </summary>
	    private bool isShowable(GONewsFeedEvent info, ref bool showMoreInfo)
	    {
	        var subtype = info.getSubtype();
	        switch (subtype)
	        {
	            case GONewsSubtype.shop_update:
                    // A shop update is showable only when it names a shop_category that parses as
                    // a ProductCategory. A ship category is also hidden while the tech_tree_lock
                    // global flag is set.
                    if (info.data != null && !string.IsNullOrEmpty(info.data.shop_category))
                    {
                        var shopCategory = ProductCategory.clan;
                        if (!Common.Utils.tryParseEnum(info.data.shop_category, out shopCategory))
                        {
                            return false;
                        }

                        if (shopCategory == ProductCategory.ship)
                        {
                            var techTreeUnlocked = _playerState.instance.state.getGlobalFlag(GlobalFlags.tech_tree_lock);
                            if (techTreeUnlocked)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
	                return false;
	            case GONewsSubtype.new_ship:
                    var techTreeUnlock = _playerState.instance.state.getGlobalFlag(GlobalFlags.tech_tree_lock);
                    return !techTreeUnlock;
                case GONewsSubtype.new_hero:
	                return true;
	            case GONewsSubtype.weekly_start:
	            case GONewsSubtype.weekly_end:
	                // Weekly start and end cards are showable only while there is a current weekly
	                // faction that is not finished.
	                bool finished;
	                var list = WeeklyQuestHelper.getOrderedWeeklyFactions();
	                var currentWeeklyFaction = WeeklyQuestHelper.getCurrentWeeklyFaction(list, out finished);
	                return currentWeeklyFaction != null && !finished;
                case GONewsSubtype.holyday_offer:
                    // Holiday offers can be opened only after the window has received offer data
                    // through setOfferData.
                    return _owner.offerData != null;
	            case GONewsSubtype.patchnote:
	            case GONewsSubtype.vita_news:
                case GONewsSubtype.direct_message:
	                showMoreInfo = true;
	                return true;
                case GONewsSubtype.booster_unopen:
                    return true;
	            default:
	                return false;
	        }
	    }

	    /// <summary>
	    /// Maps the news type to the frame and header colour. Announcements about the mercenary and
	    /// treasure hunt events use the news colour instead of the announcement colour, and any
	    /// unmapped type falls back to white.
	    /// </summary>
	    private Color getColor(GONewsType type, GONewsSubtype subtype)
	    {
	        switch (type)
	        {
	            case GONewsType.alert:
	                return warningColor;
	            case GONewsType.feature:
                case GONewsType.dmessage:
                case GONewsType.lost_reward:
	                return newsColor;
	            case GONewsType.announcement:
                    switch (subtype)
                    {
                        case GONewsSubtype.event_mercenary:
                        case GONewsSubtype.event_treasure_hunt:
                            return newsColor;
                    }
	                return announcementColor;
	            case GONewsType.ladder:
	                return winColor;
                case GONewsType.reward:
                    return rewardColor;
	        }

	        return Color.white;
	    }

	    /// <summary>
	    /// Exactly one of the user view, clan view and plain image is active. The clan view is
	    /// filled only when the owner already has clan info.
	    /// </summary>
	    private void updateImage(GONewsFeedEvent info)
	    {
            var subtype = info.getSubtype();
            _userView.gameObject.SetActive(subtype == GONewsSubtype.user_change_leader);
            _clanView.gameObject.SetActive(subtype == GONewsSubtype.clan_change_leader);
		    _image.gameObject.SetActive(!_userView.gameObject.activeSelf && !_clanView.gameObject.activeSelf);
            switch (subtype)
            {
                case GONewsSubtype.user_change_leader:
                    _userView.update(info.short_message);
                    break;
                case GONewsSubtype.clan_change_leader:
                    if (_owner.clanInfo != null)
                    {
                        _clanView.update(_owner.clanInfo.id, _owner.clanInfo.name, _owner.clanInfo.avatar, -1, false);
                        _clanPower.text = GUIUtils.formatNumber((int)_owner.clanInfo.power);
                    }
                    break;
                default:
                    _image.sprite = getImage(info);
                    break;
            }
        }

	    /// <summary>
	    /// Sprite lookup order: a bundled image named by img_id, skipped for vita_news and
	    /// patchnote; then the settings default_img from the built-in icon sheet; then the icon
	    /// named after the subtype. For example, event_mercenary with neither of the first two
	    /// resolves to the "mercenary" icon.
	    /// </summary>
	    private Sprite getImage(GONewsFeedEvent info)
	    {
	        var subtype = info.getSubtype();
	        switch (subtype)
	        {
	            case GONewsSubtype.vita_news:
                case GONewsSubtype.patchnote:
	                break;
	            default:
	                if (!string.IsNullOrEmpty(info.img_id))
                    {
                        var sprite = getBundleImage(info.img_id);
                        if (sprite != null)
                        {
                            return sprite;
                        }
                    }
	                break;
	        }

            if (Data.settings != null && !string.IsNullOrEmpty(Data.settings.default_img))
            {
                return getImage(Data.settings.default_img);
            }
	        var name = subtype.ToString();
	        switch (subtype)
	        {
                case GONewsSubtype.event_treasure_hunt:
                    name = GONewsSubtype.treasure_hunt.ToString();
                    break;
                case GONewsSubtype.event_mercenary:
	                name = GONewsSubtype.mercenary.ToString();
	                break;
	        }

	        return getImage(name);
	    }

        /// <summary>
        /// Loads the whole news feed icon sheet on each call and picks the sprite whose name
        /// matches.
        /// </summary>
        private Sprite getImage(string imgName)
        {
            var sprites = Resources.LoadAll<Sprite>("GUI/Sprites/NewsFeed/news_feed_icons");
            return sprites.find(e => e.name == imgName);
        }

        private Sprite getBundleImage(string pictureName)
	    {
			return GUIUtils.getBundledSprite(_resourceManager.instance, "NewsFeed", pictureName);
	    }

        /// <summary>
        /// Only the treasure hunt and mercenary event cards show a countdown to expiration_time.
        /// Passing 0 clears the timer for all other subtypes.
        /// </summary>
        private void updateTimer(GONewsFeedEvent info)
        {
            var subtype = info.getSubtype();
            switch (subtype)
            {
                case GONewsSubtype.event_treasure_hunt:
                case GONewsSubtype.event_mercenary:
                    updateTimer(info.expiration_time);
                    break;
                default:
                    updateTimer(0);
                    break;
            }
        }

	    /// <summary>
	    /// A single key-like token, with no spaces or '[', is tried as a localization key first.
	    /// Otherwise the message goes through extractLocalizedStringFromMsg, and if both fail the
	    /// text is returned as is. For example, "Hello world" skips the key lookup. Null or empty
	    /// input is returned unchanged, and the caller then falls back to the subtype.
	    /// </summary>
	    private string getLocalization(string locString)
	    {
	        if (string.IsNullOrEmpty(locString))
	        {
	            return locString;
	        }

            string result;
            if (!locString.Contains(" ") && !locString.Contains("["))
            {
                result = localization.localized(locString);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }
	        if (_localization.instance.extractLocalizedStringFromMsg(locString, out result))
	        {
	            return result;
	        }

	        return locString;
	    }

        /// <summary>
        /// Both panels receive the same reward set and done state. Each panel is hidden when it
        /// ends up with no items.
        /// </summary>
        private void updateRewards(RecompenseHelper reward_info, bool isDone)
        {
            _rewards.setRewards(reward_info);
			_rewards.setDone(isDone);
			_rewards.gameObject.SetActive(_rewards.itemsCount > 0);
            
			_additionalRewards.setRewards(reward_info);
			_additionalRewards.setDone(isDone);
			_additionalRewards.gameObject.SetActive(_additionalRewards.itemsCount > 0);
		}

        /// <summary>
        /// Old rows are destroyed before new ones are made, so rows never pile up across repeated
        /// Init calls. The owner's dictionary supplies the rows, and a subtype with no key gets no
        /// rows.
        /// </summary>
        private void updateRequirements(GONewsFeedEvent info)
        {
            for (var i = 0; i < _requirementsObjects.Count; ++i)
            {
                Destroy(_requirementsObjects[i]);
            }
            _requirementsObjects.Clear();

            var subtype = info.getSubtype();
            if (_owner.requirements.ContainsKey(subtype))
            {
                var list = _owner.requirements[subtype];
                for (var i = 0; i < list.Count; ++i)
                {
                    var req = GUIUtils.dupe(_requirementItemPrefab);
                    req.gameObject.SetActive(true);
                    req.init(list[i]);
                    _requirementsObjects.Add(req.gameObject);
                }
            }
        }

        /// <summary>
        /// The settings message is preferred. For no_social, the key is first formatted with a
        /// fixed platform name. Tournament cards then format the localized text with short_message
        /// as the argument.
        /// </summary>
        private void updateDescription(GONewsFeedEvent info, GONewsSubtype subtype)
        {
            if (Data.settings != null && !string.IsNullOrEmpty(Data.settings.short_message_l10n))
            {
                var message = Data.settings.short_message_l10n;
                if (subtype == GONewsSubtype.no_social)
                {
                    message = string.Format(message, "android");
                }
                _description.text = localization.localized(message);
                if (subtype == GONewsSubtype.tournaments)
                {
                    _description.format(info.short_message);
                }
            }
            else
            {
                _description.text = getLocalization(info.short_message) ?? info.subtype;
            }
        }

        /// <summary>
        /// Waits one frame before rebuilding the title's horizontal layout group, after the card
        /// has just been enabled.
        /// </summary>
        private IEnumerator updateTitleGroup()
        {
            yield return null;

            if (_title != null)
            {
                var layout = _title.transform.parent.GetComponent<HorizontalLayoutGroup>();
                GUIUtils.updateLayout(layout);
            }
        }

        #endregion
    }
}
