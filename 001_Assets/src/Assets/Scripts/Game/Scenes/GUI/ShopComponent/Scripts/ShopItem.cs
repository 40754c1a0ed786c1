/*
 * Shows one shop entry card and turns a StoreEntry into the card's look, price, rewards, buttons
 * and timers. The owner calls SetEnvironment to wire the claim, buy, check-success and restore
 * callbacks, then calls Init. Init passes the entry through show (per-category visuals),
 * updateSize, setPrice, setRewards, updateClaimableByQuests and updateLocked. Layout values cached
 * in Awake let the layout helpers restore a card after a custom layout. The canCooldown flag and
 * the deferred action hold back a card's switch from claimable to non-claimable until the GUI
 * manager reports that a screen has opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using Data.GameObjects;
using Game.Auxiliary;
using GameGraphics;
using GameGUI;
using GameGUI.Other;
using GameGUI.Widgets;
using Platform;
using Server;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Object = UnityEngine.Object;
using Game.Inventory;

namespace Game.Store {
	public class ShopItem : GUIView, ILockableView, ICarouselItem<StoreEntry>, IDisposable {
		private const string LogTag = "ShopWindow";
		/// <summary>
		/// Format for shop locale keys: the item id goes in {0} and the key kind in {1}, so item
		/// "pack_a" with "name" gives "dialog/shop/item/pack_a/name".
		/// </summary>
		private const string Shop_Locale_Path = "dialog/shop/item/{0}/{1}";

		/// <summary>
		/// Stays null until the first lockMe call creates it; lockMe reuses the same container
		/// after that.
		/// </summary>
		public LockableContainer locker { get; private set; }

		/// <summary>
		/// Setting true runs any toggleClaimable call stored while cooldowns were blocked, then
		/// clears it so it runs once. Setting false only records the flag.
		/// </summary>
		public bool canCooldown {
			get { return _canCooldown; }
			set {
				_canCooldown = value;
				if(value && _deferredCooldownState != null) {
					_deferredCooldownState();
					_deferredCooldownState = null;
				}
			}
		}
		private bool _canCooldown = true;

		public StoreEntry Data { get; set; }

		public RectTransform Rect { get { return (RectTransform)transform; } }

		/// <summary>
		/// Builds a new list on every read; the lock button entry is null while no locker exists
		/// yet.
		/// </summary>
		private List<Button> _backgroundButtons {
			get {
				return new List<Button> { buyButton.button, claimButton, cooldownButton, subscriptionInfoButton, locker != null ? locker.lockButton : null };
			}
		}

		#region const
		/// <summary>
		/// Name given to each duplicated DropChance row, so updateChances can destroy only those
		/// rows and keep the hidden template.
		/// </summary>
		private const string itemName = "Clone";
		#endregion

		#region Editor Fields
		[SerializeField] private TextMeshProUGUI _nameText;
		[SerializeField] private Text _timerText;
		[SerializeField] private TextMeshProUGUI _descriptionText;
		[SerializeField] private Image _background;
		[SerializeField] private Image _backgroundCustom;
		[SerializeField] private Image _backgroundGlow;
		[SerializeField] private Image _frame;
		[SerializeField] private Image _headerBack;
		[SerializeField] private Image _headerBackCustom;
		[SerializeField] private Image _image;
		[SerializeField] private Image _rarityImage;
		[SerializeField] private Image _glowImage;
		[SerializeField] private GameObject _splashesRoot;
		[SerializeField] private Image _freeSplash;
		[SerializeField] private Image _secondSplash;
		[SerializeField] private GameObject _descriptionContainer;
		[SerializeField] private GameObject _chancesContainer;
		[SerializeField] private DropChance _chancePrefab;
		[SerializeField] private VerticalLayoutGroup _chances;
		[SerializeField] private HeroPortraitExtension _heroPortrait;
		[SerializeField] private GearBooster _gearBooster;
		[SerializeField] private GameObject _heroExpObj;
		[SerializeField] private TextMeshProUGUI _heroExpText;
		[SerializeField] private ShipSubCategoryInfo _shipInfo;
		[SerializeField] private OfferSubCategoryInfo _offerSubCategory;
		[SerializeField] private GameObject _subscriptionPanel;
        [SerializeField] private GameObject _subscriptionDescription;
        [SerializeField] private TextMeshProUGUI _subscriptionReady;
        [SerializeField] private GameObject _subscriptionSpace;
        [SerializeField] private HorizontalLayoutGroup _commonLayout;

		public RewardPanel content;
		public LayoutElement space;
		public PayElement buyButton;
		public Button claimButton;
		public Button cooldownButton;
		public Button subscriptionInfoButton;
        public TimerRound _timer;
		#endregion


		/// <summary>
		/// Copied from the wrapper in Init; updateClaimableByQuests looks this quest up in the
		/// player's current and cooldown quests.
		/// </summary>
		[NonSerialized]
		public string questForFree;
		
		/// <summary>
		/// Holds a toggleClaimable call postponed while canCooldown is false; the canCooldown
		/// setter runs it.
		/// </summary>
		private Action _deferredCooldownState;
		/// <summary>
		/// Localized text of the timer label, read once in Awake before any timer overwrites it;
		/// toggleClaimable uses it as the format with {0} for the remaining time.
		/// </summary>
		private string _timerFormat;

		#region Resources cached prefabs
		private HeroPortraitExperience _portraitExperiencePrefab;
		#endregion


		#region Events
		private Action<ShopItem> _onClaimButtonClick;
		private Action<ShopItem> _onClickedCheckSuccess;
		private Action<ShopItem> _onRestore;
		private Action<ShopItem> _onBuyButtonClick;
		#endregion

		#region Original values
		/// <summary>
		/// Layout values from the prefab, captured in Awake; both updateLayout overloads restore
		/// them when the card is not using a custom layout.
		/// </summary>
		private Vector2 _originImageSize;
		private Vector2 _originImageAnchoredPosition;
		private float _originDescriptionPreferredHeight;
		private Vector2 _originDescriptionOffsetMax;
		private Vector2 _originBackOffsetMax;
		private float _originLayoutPreferredWidth;
		#endregion

		private ParticleAnimator _effect;
		private Quality _quality;

		private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
		private LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		private LazyInjection<ISimpleLibrary<Booster>> _boosterLibrary = new LazyInjection<ISimpleLibrary<Booster>>();
		private LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
		private LazyInjection<Game.TechTree.ITechTreeModel> _techTreeModel = new LazyInjection<Game.TechTree.ITechTreeModel>();
		private readonly LazyInjection<Quest.IQuestsModel> _questModel = new LazyInjection<Quest.IQuestsModel>();
		private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();
		private Button _debugCancelButton;
		private Grayscaler _grayscaler;

        /// <summary>
        /// Caches quality, the timer format and the original layout values before any Init can
        /// change them. Subscribes to screen-opened and quest-changed events; OnDestroy removes
        /// both handlers.
        /// </summary>
        protected override void Awake() {
			base.Awake();

			_quality = TheGame.ioc.getClass<IQualityManager>().quality;
			
			_timerText.color = GUIConstant.ColorAttention;
			_chancePrefab.gameObject.SetActive(false);
            // Must run before any timer writes to _timerText, or the format would be a timer
            // string instead of the localized template.
            _timerFormat = localization.translate(_timerText).text;
			guiManager.instance.onAfterScreenOpened += setCooldownable;

			_originImageSize = _image.rectTransform.sizeDelta;
			_originImageAnchoredPosition = _image.rectTransform.anchoredPosition;
			_originDescriptionPreferredHeight = _descriptionContainer.GetComponent<LayoutElement>().preferredHeight;
			_originDescriptionOffsetMax = _descriptionText.rectTransform.offsetMax;
			var backRect = SceneUtils.findChild<RectTransform>(_descriptionContainer, "Back");
			_originBackOffsetMax = backRect.offsetMax;
			var layoutElement = GetComponent<LayoutElement>();
			_originLayoutPreferredWidth = layoutElement.preferredWidth;
			_questModel.instance.onQuestsChanged += updateClaimableByQuests;
			// The "CancelSubscribe" child is looked up by name and hidden; nothing in this class
			// shows it again.
			_debugCancelButton = transform.Find("CancelSubscribe").GetComponent<Button>();
			_debugCancelButton.gameObject.SetActive(false);
			_grayscaler = GetComponent<Grayscaler>();
		}
		
		/// <summary>
		/// Unsubscribes from the shared GUI manager and quest model, so they do not keep calling
		/// into a destroyed card. Also stops any bundled effect and removes the claim and buy
		/// listeners.
		/// </summary>
		protected override void OnDestroy() {
			guiManager.instance.onAfterScreenOpened -= setCooldownable;
			_questModel.instance.onQuestsChanged -= updateClaimableByQuests;
			clearEffect();

			claimButton.onClick.RemoveAllListeners();
			buyButton.button.onClick.RemoveAllListeners();

			base.OnDestroy();
		}
		
		
		/// <summary>
		/// The listeners read the callback fields at click time, so a later call replaces the
		/// callbacks. Each call still adds another listener to every button. showRestore is
		/// captured for the subscription window.
		/// </summary>
		public void SetEnvironment(Action<ShopItem> onClaimButtonClick, Action<ShopItem> onClickedCheckSuccess, Action<ShopItem> onBuyButtonClick, Action<ShopItem> onRestoreClick , bool showRestore) {
			_onClaimButtonClick = onClaimButtonClick;
			_onClickedCheckSuccess = onClickedCheckSuccess;
			_onBuyButtonClick = onBuyButtonClick;
			_onRestore = onRestoreClick;

			claimButton.onClick.AddListener(() => {
				if(_onClaimButtonClick != null) {
					_onClaimButtonClick(this);
				}
			});

			// The buy button's check-success hook and the subscription window's buy action both
			// end in the same _onClickedCheckSuccess callback.
			buyButton.onClickedCheckSuccess = () => {
				if(_onClickedCheckSuccess != null) {
					_onClickedCheckSuccess(this);
				}
			};
			buyButton.button.onClick.AddListener(() => {
				if(_onBuyButtonClick != null) {
					_onBuyButtonClick(this);
				}
			});

            // Each click loads the subscription window and subscribes it to this card's buy and
            // restore handlers, passing the subscription id, the store-formatted price and the
            // restore flag.
            subscriptionInfoButton.onClick.AddListener(() => {
				var subscription = this.Data.wrapper.product.formatedPrice;
				var window = guiManager.instance.loadWindow<SubscriptionWindow>();
				window.onBuyClick += onOKSubscribeMessage;
				window.onRestoreClick += onRestoreSubscribeMessage;
				window.show(this.Data.wrapper.subscription.id, subscription, showRestore);
			});
		}

		private void onOKSubscribeMessage() {
			if(_onClickedCheckSuccess != null) {
				_onClickedCheckSuccess(this);
			}
		}

		private void onRestoreSubscribeMessage() {
			if(_onRestore != null) {
				_onRestore(this);	
			}
		}

		/// <summary>
		/// Order matters. Data must be set before show, which reads Data.itemId for the effect.
		/// updateClaimableByQuests may show the claim button, and it runs before updateLocked
		/// because updateLocked skips locking while the claim button is active.
		/// </summary>
		public void Init(StoreEntry data) {
			Data = data;

			// Clears any lock left from an earlier entry before the new state is built.
			unlockMe();

			show(data.itemId, data.wrapper, data.category);

            updateSize();

            questForFree = data.wrapper.questForFree;
			
			var price = this.Data.wrapper.price;
			var beforeDiscountPrice = this.Data.wrapper.client.full_price;
            setPrice(this.Data.wrapper.product.formatedPrice,
				this.Data.wrapper.product.price,
				price,
				beforeDiscountPrice,
				this.Data.wrapper.discountRate, this.Data.wrapper.isSubscription);

			// No pack means no rewards. Subscriptions show the subscription product's rewards;
			// other packs show their item list. Either set goes through BonusesHelper.addBonuses
			// before display.
			var rewardRecompense = this.Data.wrapper.pack == null
				? null
				: this.Data.wrapper.isSubscription
				? this.Data.wrapper.subscription.subscriptionProduct.rewards
				: this.Data.wrapper.pack.items;

			setRewards(BonusesHelper.addBonuses(rewardRecompense), this.Data.wrapper.booster);

			// Renames the GameObject after the item id.
			name = this.Data.itemId;

			moveGlow(this.Data.wrapper.glow_pos);
			updateClaimableByQuests();
			updateLocked(this.Data.isAvailableOnStart);
			// Rebuilds the outer layout after the category sections were switched on and off.
			GUIUtils.updateLayout(_commonLayout, false);
		}

        /// <summary>
        /// Widens cards that span several columns and adds the gaps they cover. With an original
        /// width of 300, width_multi 2 and spacing 20, the width is 300*2 + 20*1 = 620. Any
        /// multiplier of 1 or less keeps the original width, and Ceil rounds fractional widths up.
        /// </summary>
        private void updateSize() {
	        space.flexibleHeight = 1.0f;
	        var widthMulti = Data.wrapper.client.width_multi;
	        var layoutElement = GetComponent<LayoutElement>();
	        layoutElement.preferredWidth =
	        Mathf.Ceil(widthMulti > 1.0f ? _originLayoutPreferredWidth*widthMulti + (Data.layoutSpacing*(widthMulti-1f)) : _originLayoutPreferredWidth);
        }

		/// <summary>
		/// Resets the pay element, then picks one price source in order: a store price or a
		/// subscription, then an in-game currency price, and otherwise logs an error and leaves the
		/// button reset. Subscriptions get an empty money string because their purchase goes
		/// through the subscription window.
		/// </summary>
		private void setPrice(string cashPrice, float productPrice, RecompenseHelper price, RecompenseHelper beforeDiscountPrice, int discount_rate, bool isSubscribe) {
			buyButton.reInit();

			if(!string.IsNullOrEmpty(cashPrice) || isSubscribe) {
				// Price by IAP
				buyButton.requiredMoney = isSubscribe ? string.Empty : cashPrice;
				if(discount_rate > 0) {
					// The crossed-out price is rebuilt from the store price, the numeric price and
					// the discount rate.
					buyButton.setDiscountPrice(cashPrice, Helpers.MathHelper.getBeforeDiscountFormatedPrice(cashPrice, productPrice, discount_rate));
					buyButton.setDiscountPriceColor(true);
				}
			} else if(price != null) {
				// Price by game's currency
				if(beforeDiscountPrice == null) {
					buyButton.required = price;
				} else {
					buyButton.setDiscountPrice(price, beforeDiscountPrice);
				}
			} else {
				TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "can't show price for '{0}'!", name);
			}
		}

		/// <summary>
		/// Hides the reward panel when the reward set is empty, so cards without rewards keep no
		/// empty area.
		/// </summary>
		private void setRewards(RecompenseHelper content, Booster booster) {
			this.content.setRewards(content);

			this.content.gameObject.SetActive(!RecompenseHelperInfo.getInfo(content).isEmpty);
		}

		/// <summary>
		/// Subscriptions return early because show already drives their timer. Other items hide the
		/// timer, then become claimable when the free quest is finished. A quest on cooldown gives
		/// a stop time of cooldown_at + cooldown_duration (1000 + 3600 = 4600); otherwise the stop
		/// time stays 0 and no timer is shown. Also runs whenever the quest model reports changes.
		/// </summary>
		private void updateClaimableByQuests() {
			if(this.Data.wrapper.isSubscription || this.Data.category == ProductCategory.subscription) return;
			_timerText.gameObject.SetActive(false);
			if(string.IsNullOrEmpty(questForFree)) return;

			var isClaimable = false;
			GOPlayerQuest playerQuest;
			if(_playerState.instance.state.quests.current.TryGetValue(questForFree, out playerQuest)) {
				isClaimable = playerQuest.status == QuestStatus.finished;
			}

			var cooldownStop = 0L;
			GOPlayerCooldownQuest cooldownQuest;
			if(_playerState.instance.state.quests.on_cooldown.TryGetValue(questForFree, out cooldownQuest)) {
				cooldownStop = cooldownQuest.cooldown_at + cooldownQuest.cooldown_duration;
			}

			toggleClaimable(isClaimable, cooldownStop);
		}

		/// <summary>
		/// Claimable cards and cards without a claim button are left as they are. Otherwise the
		/// first matching rule wins: a server lock reason locks and grays the card; a disallowed
		/// entry, or one with no currency price, no money price and no subscription, locks with an
		/// error reason; anything else is unlocked.
		/// </summary>
		public void updateLocked(bool allowed) {
			if(claimButton == null || claimButton.gameObject.activeSelf) {
				// NOTE: exception for claimable rewards
				//       should be unlocked after opening
				return;
			}

			var hasNotInfo = buyButton.required == null && string.IsNullOrEmpty(buyButton.requiredMoney) && !this.Data.wrapper.isSubscription;
			var makeGrayscale = false;
			if(!string.IsNullOrEmpty(this.Data.wrapper.lockReason)) {
				lockMe(_localization.instance.localizedOrKey("dialog/general/button/unavailable"), LockReason.Requirement);
				// Tapping the lock shows the server's lock reason as a tooltip anchored to the
				// lock button.
				locker.onButtonClicked(() => {
					Tooltip.show(this.Data.wrapper.lockReason, locker.lockButton);
				});
				makeGrayscale = true;
			} else if(!allowed || hasNotInfo) {
				lockMe(_localization.instance.localizedOrKey("dialog/general/button/unavailable"), LockReason.Error);
			} else {
				unlockMe();
			}

			// Grayscale is turned off again whenever the card is not locked by a lock reason, so
			// it never outlives that case.
			if(_grayscaler != null)
				_grayscaler.setGrayscaleMode(makeGrayscale, false, true);
		}
		
		public void Clear() {
		}
		
		public void Dispose() {
		}

        /// <summary>
        /// Resets every optional section, color and ribbon to its default first, so a reused card
        /// keeps nothing from a previous category. Then one category branch fills in the name,
        /// description and visible parts. Unknown categories throw. The bundled effect is skipped
        /// on low quality and for ships, and it is keyed by Data.itemId, so Data must already be
        /// set.
        /// </summary>
        public void show(string itemId, ProductWrapper wrapper, ProductCategory category) {
	        clearEffect();

			if(_quality != Quality.Low && category != ProductCategory.ship) {
				_effect = GUIUtils.applyBundledEffect(_resourceManager.instance, _image.transform, "Shop/Effects", this.Data.itemId);
			}
			_nameText.color = Color.white;
			_background.color = GUIConstant.settings.miscellaniosColors.windowContentBackColor;
			_backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentGlowColor;
			_headerBack.color = GUIConstant.HeadersColors[1];

			_shipInfo.Clear();
			_image.gameObject.SetActive(true);
			_freeSplash.transform.parent.gameObject.SetActive(false);
			_secondSplash.transform.parent.gameObject.SetActive(false);
			claimButton.gameObject.SetActive(false);
			_subscriptionPanel.gameObject.SetActive(false);
			buyButton.transform.parent.gameObject.SetActive(true);
			subscriptionInfoButton.gameObject.SetActive(false);
			cooldownButton.gameObject.SetActive(false);
            _subscriptionDescription.gameObject.SetActive(false);
            _subscriptionSpace.gameObject.SetActive(false);
            _backgroundCustom.gameObject.SetActive(false);
            _headerBackCustom.gameObject.SetActive(false);
            // This local hides the GameObject's name property inside this method; only the card's
            // text uses it.
            string name;
			string description = string.Empty;
			switch(category) {
				// Ids containing "_pack" switch to the multi-pack layout with a description;
				// single boosters keep the glow and the chances title.
				case ProductCategory.heroes:
					name = _localization.instance.localizedOrKey(LocPath.Item.Name(ItemType.booster, itemId));
					updateDiscount(wrapper);
					updateChances(wrapper, false);
					_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", itemId);
					_chancesContainer.SetActive(true);
					_heroPortrait.gameObject.SetActive(false);
					_rarityImage.gameObject.SetActive(false);
					_gearBooster.gameObject.SetActive(false);
					_heroExpObj.gameObject.SetActive(false);
					_shipInfo.gameObject.SetActive(false);
					if(_offerSubCategory != null)
						_offerSubCategory.gameObject.SetActive(false);
					updateLayout(itemId.Contains("_pack"));
					if(itemId.Contains("_pack")) {
					   	description = _localization.instance.localizedOrKey(LocPath.Item.Description(ItemType.booster, itemId));
					}
					break;

                // Avatar boosters use the special title color, custom backgrounds and avatar drop
                // icons. Avatar packs replace the image and chances with the offer sub-category
                // view built from the pack items.
                case ProductCategory.avatars:
                        name = _localization.instance.localizedOrKey(LocPath.Item.Name(ItemType.booster, itemId));
						updateDiscount(wrapper);
						updateChances(wrapper, true);
                        _nameText.color = GUIConstant.BoosterTitleSpecial;
                        _image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", itemId);
                        _chancesContainer.SetActive(true);

                        _backgroundCustom.gameObject.SetActive(true);
                        _headerBackCustom.gameObject.SetActive(true);
                        _descriptionContainer.SetActive(false);
                        _heroPortrait.gameObject.SetActive(false);
                        _rarityImage.gameObject.SetActive(false);
                        _gearBooster.gameObject.SetActive(false);
                        _heroExpObj.gameObject.SetActive(false);
                        _shipInfo.gameObject.SetActive(false);
                        if (itemId.Contains("_pack"))
                        {
                            _image.gameObject.SetActive(false);
                            _chancesContainer.SetActive(false);
                            if (_offerSubCategory != null)
                            {
                                _offerSubCategory.gameObject.SetActive(true);
                                _offerSubCategory.init(itemId, this.Data.wrapper.pack.items);
                            }
                        }
                        break;

                // Currency, tech point and subscription products share this branch. The image
                // falls back to the item id when no img_id is given, and the image size and
                // position come from the wrapper when present.
                case ProductCategory.premium:
                case ProductCategory.gold:
                case ProductCategory.tech_points:
				case ProductCategory.subscription:
					var nameKey = string.Format(Shop_Locale_Path, itemId, "name");
					name = _localization.instance.localizedOrKey(nameKey);
	                _subscriptionSpace.gameObject.SetActive(true);
					_image.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", string.IsNullOrEmpty(wrapper.client.img_id) ? itemId : wrapper.client.img_id);
					updateLayout(this.Data.wrapper);
					_chancesContainer.SetActive(false);
					_descriptionContainer.SetActive(true);
					_heroPortrait.gameObject.SetActive(false);
					_rarityImage.gameObject.SetActive(false);
					_gearBooster.gameObject.SetActive(false);
					_heroExpObj.gameObject.SetActive(false);
					_shipInfo.gameObject.SetActive(false);
					// One-time offers get their own palette and a ribbon; a subscription below
					// overwrites this ribbon's text and color.
					if(wrapper.oneTime) {
						_background.color = GUIConstant.settings.miscellaniosColors.windowContentOneTimeBackColor;
						_backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentOneTimeGlowColor;
						_headerBack.color = GUIConstant.HeadersColors[3];
						var tmText = _freeSplash.GetComponentInChildren<TextMeshProUGUI>();
						tmText.text = "ONE-TIME\nOFFER!";
						tmText.fontSize = 45f;
						GUIUtils.setRibbonMaterial(_freeSplash, SplashColorSet.Action);
						_freeSplash.transform.parent.gameObject.RectTransform().sizeDelta = new Vector2(230, 230);
						_freeSplash.transform.parent.gameObject.SetActive(true);
					}

                    // Header and frame colors follow the subscription state, checked in this
                    // order: claimable uses the action color, then active uses the info color,
                    // then the defaults.
                    if (wrapper.isSubscription)
                    {
                        _subscriptionDescription.gameObject.SetActive(true);

                        _background.color = GUIConstant.settings.miscellaniosColors.subscriptionBackColor;
                        _backgroundGlow.color = GUIConstant.settings.miscellaniosColors.subscriptionGlowColor;
                        _headerBack.color = (this.Data.wrapper.subscription.isClaimable ) ? GUIConstant.ColorAction : (this.Data.wrapper.subscription.isActive) ? GUIConstant.ColorInfo : GUIConstant.settings.miscellaniosColors.subscriptionHeaderColor;
                        _frame.color = (this.Data.wrapper.subscription.isClaimable ) ? GUIConstant.ColorAction : ( this.Data.wrapper.subscription.isActive) ? GUIConstant.ColorInfo : Color.white;
                        var subscriptionRewardPanel = _subscriptionPanel.GetComponentInChildren<RewardPanel>();
						if(wrapper.subscription.isClaimable) {
							_subscriptionPanel.SetActive(true);
                            _subscriptionReady.text = GetComponent<GUILocalized>().localized("ready", _subscriptionReady);
							subscriptionRewardPanel.setRewards(BonusesHelper.addBonuses(wrapper.subscription.subscription.rewards), null);
						} else if(!wrapper.subscription.isActive) {
							_subscriptionPanel.SetActive(true);
                            _subscriptionReady.text = GetComponent<GUILocalized>().localized(wrapper.subscription.id + "_not_active", _subscriptionReady);
                            var rewardsHelper = new RecompenseHelper();
                            rewardsHelper.premium = wrapper.subscription.subscriptionProduct.rewards.premium;
							rewardsHelper = BonusesHelper.addBonuses(rewardsHelper);
							rewardsHelper.premium = rewardsHelper.premium * wrapper.subscription.subscriptionProduct.period;
                            subscriptionRewardPanel.setRewards(rewardsHelper, null);
						}
                        // The info button appears only when the subscription is neither active nor
                        // claimable. The buy button is always hidden here, and the cooldown button
                        // shows while the subscription is active but not yet claimable.
                        subscriptionInfoButton.gameObject.SetActive(!wrapper.subscription.isActive && !wrapper.subscription.isClaimable);
                        buyButton.transform.parent.gameObject.SetActive(false);
                        claimButton.gameObject.SetActive(wrapper.subscription.isClaimable);
                        cooldownButton.gameObject.SetActive(wrapper.subscription.isActive && !wrapper.subscription.isClaimable);
						if(wrapper.subscription.isActive) {
							setTimerData(wrapper.subscription.subscription.expired_at, _localization.instance.localizedOrKey("dialog/shop/item/subscription/timer"), _localization.instance.localizedOrKey("dialog/shop/item/subscription/renewal_waiting"), true);
							if(!wrapper.subscription.isClaimable) {
								// The next accrual time is shifted by the difference between the
								// server and client offsets. The cooldown ring spans one day,
								// 86400 seconds.
								setCooldownData(wrapper.subscription.subscription.nextAccure + (_serverTime.instance.serverOffset - _serverTime.instance.clientOffset), (long)TimeSpan.FromDays(1).TotalSeconds);
							}
						} else {
							_guiTimer.instance.tryRemoveTimer(_timerText);
							_timerText.gameObject.SetActive(false);
						}
						var tmText2 = _freeSplash.GetComponentInChildren<TextMeshProUGUI>();
						tmText2.text = "BEST\nDEAL!";
						tmText2.fontSize = 45f;
                        GUIUtils.setRibbonMaterial(_freeSplash, SplashColorSet.Attention);
                        _freeSplash.transform.parent.gameObject.RectTransform().sizeDelta = new Vector2(230, 230);
						_freeSplash.transform.parent.gameObject.SetActive(true);
                    }
                    break;
				// Clan products start with an empty name. Hero-experience rewards show a hero
				// portrait; inventory rewards show a gear booster. If neither applies, the name
				// stays empty and no image is shown.
				case ProductCategory.clan:
					_background.color = GUIConstant.settings.miscellaniosColors.clanShopBackColor;
					_backgroundGlow.color = GUIConstant.settings.miscellaniosColors.clanShopGlowColor;
					_headerBack.color = GUIConstant.HeadersColors[0];
					name = string.Empty;

					if(RecompenseHelperInfo.getInfo(wrapper.clanProduct.item).hasHeroExperience) {
						_rarityImage.gameObject.SetActive(true);
						_descriptionContainer.SetActive(false);
						_heroExpObj.gameObject.SetActive(true);
					   	_rarityImage.gameObject.SetActive(true);
                        _gearBooster.gameObject.SetActive(false);
						// The experience portrait prefab is duplicated once and reused on later
						// shows.
						if(_portraitExperiencePrefab == null) {
							_portraitExperiencePrefab = GUIUtils.dupe(HeroPortraitExperience.prefab());
						}

						string heroId = string.Empty;
						var exp = 0;
						// Only the first hero-experience entry is used; the loop breaks after it.
						foreach(var kvp in wrapper.clanProduct.item.hero_exp) {
							heroId = kvp.Key;
							exp = kvp.Value;
							break;
						}
						
						_heroPortrait.gameObject.SetActive(true);
						PlayerHero hero;
						if(_playerState.instance.state.heroes.by_id.ContainsKey(heroId)) {
							hero = _playerState.instance.state.heroes.by_id[heroId];
						} else {
							hero = new PlayerHero();
							hero.id = heroId;
							hero.goHero = _goHeroFactory.instance.getHero(heroId, 0, 0, 0, null, null, null);
						}

						_heroPortrait.Init(hero);
						_rarityImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "ShopRarityBack", hero.goHero.Rarity.ToString().ToLower());
						if(hero.status == GOHeroStatus.on_duty || hero.status == GOHeroStatus.recovery || hero.status == GOHeroStatus.serve) {
							_heroPortrait.heroPortrait.colorize(Color.white, 1f);
						}

						name = _localization.instance.localizedOrKey(LocPath.Hero.Name(hero.id));
						_heroExpText.text = exp.ToString();
		
						_descriptionContainer.SetActive(false);
						_gearBooster.gameObject.SetActive(false);
						_image.gameObject.SetActive(false);

					} else if(RecompenseHelperInfo.getInfo(wrapper.clanProduct.item).hasInventory) {
						if(_portraitExperiencePrefab != null) {
							_portraitExperiencePrefab.gameObject.SetActive(false);
						}
						
						string itemId2 = string.Empty;
						// Without a break, this loop leaves the last inventory key in itemId2.
						foreach(KeyValuePair<string, int> kvp in wrapper.clanProduct.item.inventory) {
							itemId2 = kvp.Key;
						}

						var booster = _boosterLibrary.instance.itemById(itemId2);
						// The display name uses the booster's imitate id when set, otherwise its
						// product id; both the name and description keys use it.
						var bName = string.IsNullOrEmpty(booster.client.imitate) ? booster.product_id : booster.client.imitate;
						
						_gearBooster.init(booster);
						_gearBooster.gameObject.SetActive(true);
						
						name = _localization.instance.localizedOrKey(LocPath.Item.Name(ItemType.booster, bName));
						description = _localization.instance.localizedOrKey(LocPath.Item.Description(ItemType.booster, bName));
						_descriptionContainer.SetActive(true);
						_heroPortrait.gameObject.SetActive(false);
						_rarityImage.gameObject.SetActive(false);
						_heroExpObj.gameObject.SetActive(false);
					}

					_image.gameObject.SetActive(false);
					_chancesContainer.SetActive(false);
					_shipInfo.gameObject.SetActive(false);
					break;
				// Ships show their tech tree buffs instead of an image. This branch also never got
				// the bundled effect above.
				case ProductCategory.ship:
					updateDiscount(wrapper);
					var shipNameKey = string.Format(Shop_Locale_Path, itemId, "name");
					name = _localization.instance.localizedOrKey(shipNameKey);
					_image.gameObject.SetActive(false);
					_chancesContainer.SetActive(false);
					_descriptionContainer.SetActive(false);
					_heroPortrait.gameObject.SetActive(false);
					_rarityImage.gameObject.SetActive(false);
					_gearBooster.gameObject.SetActive(false);
					_heroExpObj.gameObject.SetActive(false);
						
					_shipInfo.gameObject.SetActive(true);

					var buffs = _techTreeModel.instance.getShipById(itemId).buffs;
					_shipInfo.init(buffs, itemId);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// The epic copy is refreshed after each text change so it matches the new text.
			_nameText.text = name;
			GUIUtils.updateEpicCopy(_nameText, false);

			_descriptionText.text = description;
			GUIUtils.updateEpicCopy(_descriptionText, false);

			base.show();
		}

        /// <summary>
        /// A non-zero discount shows a ribbon; for example, 25 renders as "25%" over "OFF!" with
        /// size tags. Cards at least two columns wide move the splashes to y = -40. A positive time
        /// limit shows the second splash, which show hid beforehand.
        /// </summary>
        private void updateDiscount(ProductWrapper wrapper) {
            var discount = wrapper.discountRate;
	        if (discount != 0)
	        {
		        GUIUtils.setRibbonMaterial(_freeSplash, SplashColorSet.Action);
		        _freeSplash.GetComponentInChildren<TextMeshProUGUI>().text = $"<size=+10>{discount}%\n<size=-10>OFF!";
		        _freeSplash.transform.parent.gameObject.SetActive(true);
	        }
	        else
	        {
		        _freeSplash.transform.parent.gameObject.SetActive(false);
	        }

	        if (wrapper.client.width_multi >= 2.0f && _splashesRoot.gameObject != null)
	        {
		        _splashesRoot.RectTransform().anchoredPosition = new Vector2(_splashesRoot.RectTransform().anchoredPosition.x, -40);
			}
			
			if(wrapper.client.time_limit > 0)
			{
				_secondSplash.transform.parent.gameObject.SetActive(true);
				GUIUtils.setRibbonMaterial(_secondSplash, SplashColorSet.AttentionExtra);
			}
        }
        
		/// <summary>
		/// Multi-pack cards use a fixed larger image (610x715 at y 150) and a 180-high description
		/// with tighter top offsets (-20 and -8). Single items restore the sizes and offsets cached
		/// in Awake.
		/// </summary>
		private void updateLayout(bool isMultiplePack) {
			_glowImage.gameObject.SetActive(!isMultiplePack);
			_image.rectTransform.sizeDelta = isMultiplePack ?  new Vector2(610, 715) : _originImageSize;

			_descriptionContainer.SetActive(isMultiplePack);

			_chancesContainer.transform.Find("Title").gameObject.SetActive(!isMultiplePack);

			_image.rectTransform.anchoredPosition = isMultiplePack ? new Vector2(_image.rectTransform.anchoredPosition.x, 150) : _originImageAnchoredPosition;
			_descriptionContainer.GetComponent<LayoutElement>().preferredHeight = isMultiplePack ? 180 : _originDescriptionPreferredHeight;
			_descriptionText.rectTransform.offsetMax = isMultiplePack ? new Vector2(_descriptionText.rectTransform.offsetMax.x, -20) : _originDescriptionOffsetMax;
			var backRect = SceneUtils.findChild<RectTransform>(_descriptionContainer, "Back");
			backRect.offsetMax = isMultiplePack ? new Vector2(backRect.offsetMax.x, -8) : _originBackOffsetMax;
        }

		/// <summary>
		/// Server-given image size and position override the prefab's; missing values fall back to
		/// the cached originals.
		/// </summary>
		private void updateLayout(ProductWrapper wrapper) {
			_image.rectTransform.sizeDelta = wrapper.image_size != null ?  wrapper.image_size.toVector() : _originImageSize;
			_image.rectTransform.anchoredPosition = wrapper.image_pos != null ? wrapper.image_pos.toVector() : _originImageAnchoredPosition;
		}
		
		public void moveGlow(Data.Position2D pos) {
			GUIUtils.setAnchoredPosition(_glowImage, pos);
		}
		
		/// <summary>
		/// A claimable state applies at once and turns canCooldown off. After that, a non-claimable
		/// state is stored instead of applied, until the next screen-opened event sets canCooldown
		/// back to true. The claim button then stays visible until the player leaves the screen.
		/// </summary>
		public void toggleClaimable(bool claimable, long cooldownStop) {
			if(claimable) {
				canCooldown = false;
			}
			if(!claimable && !canCooldown) {
				_deferredCooldownState = () => {
					toggleClaimable(claimable, cooldownStop);
				};
				return;
			}
			_background.color = GUIConstant.settings.miscellaniosColors.windowContentBackClaimColor;
			_backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentGlowClaimColor;
			_headerBack.color = GUIConstant.HeadersColors[2];
			GUIUtils.setRibbonMaterial(_freeSplash, SplashColorSet.Warning);
			// The ribbon and claim button appear only when claimable; the buy button's container
			// shows otherwise.
			_freeSplash.transform.parent.gameObject.SetActive(claimable);
			buyButton.transform.parent.gameObject.SetActive(!claimable);
			claimButton.gameObject.SetActive(claimable);
			// No last-day text is passed, so quest cooldowns always use the long time format.
			setTimerData(cooldownStop, _timerFormat, null);
		}

		/// <summary>
		/// Stops the particle animation before destroying its GameObject.
		/// </summary>
		private void clearEffect() {
			if(_effect != null) {
				_effect.stop();
				Destroy(_effect.gameObject);
			}
		}

		/// <summary>
		/// A positive end time shows the round timer and the cooldown button. Listeners are cleared
		/// before adding, so repeated calls leave one tooltip listener. A zero or negative end
		/// hides both.
		/// </summary>
		private void setCooldownData(long end, long duration) {
			if(end > 0) {
                _timer.showEnding(end, duration);
				cooldownButton.gameObject.SetActive(true);
				cooldownButton.onClick.RemoveAllListeners();
				cooldownButton.onClick.AddListener(() =>
				{
					_timer.showTooltip();
                });
			} else {
				cooldownButton.gameObject.SetActive(false);
                _timer.hide();
            }
		}

		/// <summary>
		/// Removes any timer already bound to the label, so only one updater writes to it. A stop
		/// time of 0 or less hides the label. In day mode with a last-day text, a past stop time
		/// shows that text at once, and the running timer switches to it once less than one day
		/// remains. Otherwise the remaining time is formatted into timerFormat; day mode passes
		/// whole seconds, for example 183600 for 2 days 3 hours.
		/// </summary>
		private void setTimerData(long cooldownStop, string timerFormat, string lastDayFromat, bool showDays = false) {
			_guiTimer.instance.tryRemoveTimer(_timerText);
			if(cooldownStop > 0) {
				_timerText.gameObject.SetActive(true);
				if(_serverTime.instance.nowTimestamp >= cooldownStop && showDays && !string.IsNullOrEmpty(lastDayFromat)) {
					_timerText.text = lastDayFromat;
				} else {
					_guiTimer.instance.createUpdateTimer(
						GUITimerSettings.fromStop(_timerText, cooldownStop).apply(
						time => {
							if(showDays && !string.IsNullOrEmpty(lastDayFromat) && time.TotalDays < 1) {
								return lastDayFromat;
							}
							return string.Format(timerFormat, showDays ? TimeFormatter.formatTimeDays((int)time.TotalSeconds) : TimeFormatter.formatTimeLong(time));
						}
					));
				}
			} else {
				_timerText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Creates the container on first use, then locks the card's buy-button area with the given
		/// text and reason and hands it the item image.
		/// </summary>
		public void lockMe(string lockedText, LockReason reason) {
			locker = locker ?? new LockableContainer();
			locker.init(null, new GameObject[]{ buyButton.transform.parent.gameObject });
			locker.lockMe(this, buyButton.transform.parent.transform.parent, lockedText, new Image[]{ _image, }, reason);
		}

		public void unlockMe() {
			locker.unlockNotNull();
		}

		/// <summary>
		/// Removes all child objects and renames the card.
		/// </summary>
		public void setDummy() {
			SceneUtils.destroyChildren(transform, true, null);
			name = "Dummy";
		}

		/// <summary>
		/// Destroys earlier clone rows first, so a reused card does not stack rows. With no rarity
		/// descriptions nothing is added. Rows come from all_of (matched by hero column name) when
		/// set, otherwise from one_of (matched by key).
		/// </summary>
		private void updateChances(ProductWrapper wrapper, bool isAvatar) {
			SceneUtils.destroyChildren(_chances.transform, true, ( item => item.name == itemName ));
			
			var rarities = wrapper.client.description;
			if(rarities == null) return;

			var all_of = wrapper.booster.all_of;
			var one_of = wrapper.booster.one_of;
			if(all_of != null) {
				updateChances(rarities, (rarityName) => all_of.find( x => x.hero.hero_id.column_name == rarityName), isAvatar);
			} else if (one_of != null) {
				updateChances(rarities, rarityName => one_of.find(x => x.Key == rarityName).Value, isAvatar);
			}
		}

		/// <summary>
		/// Keys that do not parse as a hero rarity, and rarities the booster does not define, are
		/// skipped. A non-empty amount list is read as [min, max], and the rarity's card bonus is
		/// added to both ends, so [2, 4] with a bonus of 1 shows "3-5". An empty list gives 0 plus
		/// the bonus.
		/// </summary>
		private void updateChances(Dictionary<string, string> description, Func<string, BoosterGenerateParameters> getAmount, bool isAvatar) {
			var rarityToCardDrop = new Dictionary<GOHeroRarity, DropChance>();
			foreach(var kvp in description) {
				GOHeroRarity rarity;
				if(!Utils.tryParseEnum(kvp.Key, out rarity)) {
					continue;
				}
				var boosterRarity = getAmount(kvp.Key);
				if(boosterRarity == null) continue;

				var amount = boosterRarity.amount;
				var minAmount = 0;
				var maxAmount = 0;
				if(amount != null && amount.Count > 0) {
					minAmount = amount[0];
					maxAmount = amount[1];
				}
				var dropCount = BonusesHelper.getCardBonus(kvp.Key);

		    	var dropChance = GUIUtils.dupe(_chancePrefab);
				dropChance.name = itemName;
                var amountString = string.Format("{0}-{1}", minAmount + dropCount, maxAmount + dropCount);

                dropChance.set(rarity, amountString, kvp.Value, isAvatar ? DropImgEnum.Avatars : DropImgEnum.Heroes);
				dropChance.gameObject.SetActive(true);
				rarityToCardDrop[rarity] = dropChance;
			}

            // Moves the rows into the rarity enum's declaration order, whatever order the
            // description dictionary had.
            foreach (var elem in Enum.GetValues(typeof(GOHeroRarity)))
            {
                if (rarityToCardDrop.ContainsKey((GOHeroRarity)elem))
                    rarityToCardDrop[(GOHeroRarity)elem].transform.SetAsLastSibling();
            }
        }

		/// <summary>
		/// Called after a screen opens; setting the flag runs any claimable-to-cooldown switch that
		/// toggleClaimable put off.
		/// </summary>
		private void setCooldownable() {
			canCooldown = true;
		}
    }
}
