/*
 * Base view for one store entry card. Init takes a StoreEntry, resets the lock state and any
 * particle effect, tints the card parts and rebuilds the splash widgets. It then lets the subclass
 * build its content through generateItem, widens the card, and sets the price and lock state.
 * SetEnvironment stores the callbacks that the buy button's listeners forward to, each receiving
 * the card itself. Subclasses fill the timer, drop chance and reward areas through setTimerData,
 * updateChances and setRewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GameGUI;
using Platform;
using Data;
using Common;
using Helpers;
using GameGUI.Other;
using GameGraphics;
using Data.GameObjects;
using Game.Auxiliary;
using Server;
using GameGUI.Widgets;

namespace Game.Store
{
    public abstract class ShopIItem:
        GUIView,
        ILockableView,
        ICarouselItem<StoreEntry>,
        IDisposable
    {
        /// <summary>
        /// Name given to every duplicated drop chance row, so updateChances can find and destroy
        /// the previous rows by this name before building new ones.
        /// </summary>
        private const string itemName = "Clone";
        private const string LogTag = "ShopWindow";

        [SerializeField]
        protected LayoutElement _layoutElement;
        [SerializeField]
        protected TMPro.TextMeshProUGUI _nameText;
        [SerializeField]
        protected Image _image;
        [SerializeField]
        protected Image _background;
        [SerializeField]
        protected Image _backgroundGlow;
        [SerializeField]
        protected Image _headerBack;
        [SerializeField]
        protected GameObject _splashesRoot;
        [SerializeField]
        public PayElement buyButton;
        [SerializeField]
        public Button claimButton;
        [SerializeField]
        protected Text _timerText;
        [SerializeField]
        private RewardPanel _rewardContent;
        [SerializeField]
        private DropChance _chancePrefab;
        [SerializeField]
        protected VerticalLayoutGroup _chances;

        /// <summary>
        /// Callbacks stored by SetEnvironment; each receives this card, so one handler in the
        /// owning window can serve many cards.
        /// </summary>
        protected Action<ShopIItem> _onClaimButtonClick;
        protected Action<ShopIItem> _onClickedCheckSuccess;
        protected Action<ShopIItem> _onRestore;
        private Action<ShopIItem> _onBuyButtonClick;

        /// <summary>
        /// Created lazily by lockMe and stays null until the card is first locked.
        /// </summary>
        public LockableContainer locker { get; private set; }

        private ICarouselItem<StoreEntry> _carouselItemImplementation;

        private ParticleAnimator _effect = null;

        protected bool _showRestore = false;

        private HorizontalLayoutGroup _commonLayout;

        private Grayscaler _grayscaler;

        protected LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();

        protected LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

        protected LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();

        protected LazyInjection<GameGraphics.IQualityManager> _quality = new LazyInjection<GameGraphics.IQualityManager>();

        protected LazyInjection<GameGUI.IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        protected List<OfferSplash> _splashItms = new List<OfferSplash>();

        public StoreEntry Data { get; set; }

        public RectTransform Rect
        {
            get { return (RectTransform)transform; }
        }

        public void SetEnvironment(Action<ShopIItem> onClaimButtonClick, Action<ShopIItem> onClickedCheckSuccess,
            Action<ShopIItem> onBuyButtonClick, Action<ShopIItem> onRestoreClick, bool showRestore)
        {
            this._onClaimButtonClick = onClaimButtonClick;
            this._onClickedCheckSuccess = onClickedCheckSuccess;
            this._onBuyButtonClick = onBuyButtonClick;
            this._onRestore = onRestoreClick;
            this._showRestore = showRestore;

            // The lambdas read the callback fields when clicked, not when created, so they use
            // whatever callbacks the latest SetEnvironment call stored.
            buyButton.onClickedCheckSuccess = () =>
            {
                if (_onClickedCheckSuccess != null)
                {
                    _onClickedCheckSuccess(this);
                }
            };
            buyButton.button.onClick.AddListener(() =>
            {
                if (_onBuyButtonClick != null)
                {
                    _onBuyButtonClick(this);
                }
            });
        }
        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();
            // Captured once in Awake so updateSize always scales from the prefab width instead of
            // an already widened one when a card is reused.
            _originLayoutPreferredWidth = _layoutElement.preferredWidth;
            _grayscaler = GetComponent<Grayscaler>();
        }

        #endregion

        #region Helpers
        public void Init(StoreEntry data)
        {
            Data = data;

            // Unlocking and clearing the old effect first matters when the card is reused for
            // another entry; otherwise a previous lock overlay or particle effect would remain.
            unlockMe();
            clearEffect();
            // The bundled particle effect is skipped on low quality and for cards without an
            // image; it is looked up by the entry's item id.
            if (_quality.instance.quality != Quality.Low && _image != null)
            {
                _effect = GUIUtils.applyBundledEffect(_resourceManager.instance, _image.transform, "Shop/Effects", Data.itemId);
            }

            _nameText.color = Color.white;
            if (_background != null)
                _background.color = GUIConstant.settings.miscellaniosColors.windowContentBackColor;
            if (_backgroundGlow != null)
                _backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentGlowColor;

            if (_headerBack != null)
                _headerBack.color = GUIConstant.HeadersColors[(int)GUIConstant.HeaderType.Window];
            if (_timerText != null)
                _timerText.color = GUIConstant.ColorAttention;

            // Content is generated and the width set before the parent horizontal layout is
            // refreshed, so the layout sees the card's final size.
            updateSplashes(data.wrapper.client.splashes);
            generateItem(Data);
            updateSize();
            // The parent layout group is looked up once, on the first Init that finds a parent.
            if ((_commonLayout == null) && (gameObject.transform.parent != null))
            {
                _commonLayout = gameObject.transform.parent.GetComponent<HorizontalLayoutGroup>();
            }
            if (_commonLayout != null)
            {
                _commonLayout.updateLayout(false);
            }

            RecompenseHelper price = Data.wrapper.price;
            RecompenseHelper fullPrice = Data.wrapper.client.full_price;
            setPrice(Data.wrapper.product.formatedPrice, Data.wrapper.product.price, price, fullPrice, Data.wrapper.discountRate, Data.wrapper.isSubscription);
            name = Data.itemId;

            // Runs last because updateLocked reads the buy button's required price fields that
            // setPrice has just written.
            updateLocked(Data.isAvailableOnStart);
        }

        private void updateSplashes(List<SplashData> splashes)
        {
            // Old splash widgets are cleared and removed before new ones are loaded; a null splash
            // list leaves the current ones in place.
            if (_splashesRoot != null && splashes != null)
            {
                if(_splashItms != null)
                {
                    foreach (var splash in _splashItms)
                    {
                        splash.clear();
                        UnityEngine.Object.Destroy(splash);
                    }
                    _splashItms.Clear();
                }

                foreach (var item in splashes)
                {
                    OfferSplash splash = guiLoader.instance.loadWidget<OfferSplash>(_splashesRoot.transform, false);
                    _splashItms.Add(splash);
                    splash.init(item);
                }
            }
        }

        private float _originLayoutPreferredWidth;
        private void updateSize()
        {
            // A card spanning several slots also takes the spacing between them, e.g. width 200,
            // multi 2, spacing 10 gives 200*2 + 10*1 = 410. A multiplier of 1 or less keeps the
            // original width, and the result is rounded up.
            float multi = Data.wrapper.client.width_multi;
            _layoutElement.preferredWidth = Mathf.Ceil((multi > 1.0f) ? _originLayoutPreferredWidth * multi + Data.layoutSpacing * (multi - 1.0f) : _originLayoutPreferredWidth);
        }

        /// <summary>
        /// Chooses between a real-money price and an in-game price. A non-empty cash price or a
        /// subscription marks the entry as a real purchase, and a subscription gets an empty price
        /// string. Otherwise an in-game price is shown, using the full price as the before-discount
        /// value when present; with neither, only an error is logged.
        /// </summary>
        private void setPrice(string cashPrice, float productPrice, RecompenseHelper price, RecompenseHelper beforeDiscountPrice, int discountRate, bool isSubscribe)
        {
            // Reset so a reused card does not keep the previous entry's price or discount display.
            buyButton.reInit();

            if (!String.IsNullOrEmpty(cashPrice) || isSubscribe)    // Note: a subscription shows no price
            {
                buyButton.requiredMoney = isSubscribe ? string.Empty : cashPrice;
                Data.isRealBuy = true;

                if (discountRate > 0)
                {
                    // The before-discount text is derived by MathHelper from the cash price, the
                    // numeric product price and the discount rate.
                    buyButton.setDiscountPrice(cashPrice, MathHelper.getBeforeDiscountFormatedPrice(cashPrice, productPrice, discountRate));
                    buyButton.setDiscountPriceColor(true);
                }
            }
            else if (price != null)
            {
                if (beforeDiscountPrice == null)
                    buyButton.required = price;
                else
                    buyButton.setDiscountPrice(price, beforeDiscountPrice);
                Data.isRealBuy = false;
            }
            else
            {
                TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "can't show price for '{0}'!", name);
            }
        }

        /// <summary>
        /// Shows a countdown to cooldownStop in _timerText, or hides the text when cooldownStop is
        /// 0 or less. Any earlier timer on the same text is removed first, so two timers never
        /// write to it. With showDays and a last-day text, that text replaces the countdown once
        /// the stop time has passed or less than a day remains. Otherwise timerFormat receives the
        /// remaining time, in day form when showDays is set.
        /// </summary>
        protected void setTimerData(long cooldownStop, string timerFormat, string lastDayFromat, bool showDays = false)
        {
            _guiTimer.instance.tryRemoveTimer(_timerText);
            if (cooldownStop > 0)
            {
                _timerText.gameObject.SetActive(true);
                if (_serverTime.instance.nowTimestamp >= cooldownStop && showDays && !string.IsNullOrEmpty(lastDayFromat))
                {
                    _timerText.text = lastDayFromat;
                }
                else
                {
                    _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromStop(_timerText, cooldownStop)
                        .apply((time) => showDays && !string.IsNullOrEmpty(lastDayFromat) && time.TotalDays < 1 ? lastDayFromat : string.Format(timerFormat, showDays ? TimeFormatter.formatTimeDays((int)time.TotalSeconds) : TimeFormatter.formatTimeLong(time))));
                }
            }
            else
            {
                _timerText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Nothing happens when there is no claim button or when it is active. A lock reason wins:
        /// the card locks with Requirement, and clicking the lock button shows the reason as a
        /// tooltip. Otherwise it locks with Error when not allowed, or when it has neither price
        /// and is no subscription; else it unlocks. Only the lock-reason case turns the card grey.
        /// </summary>
        public void updateLocked(bool allowed)
        {
            if (claimButton == null || claimButton.gameObject.activeSelf)
                return;

            bool notShowIfEmpty = buyButton.required == null && string.IsNullOrEmpty(buyButton.requiredMoney) && !Data.wrapper.isSubscription;

            bool lockByReason = false;
            if (!string.IsNullOrEmpty(Data.wrapper.lockReason))
            {
                lockMe(_localization.instance.localizedOrKey("dialog/general/button/unavailable"), GameGUI.LockReason.Requirement);
                locker.onButtonClicked(() => Tooltip.show(Data.wrapper.lockReason, locker.lockButton));
                lockByReason = true;
            }
            else if (!allowed || notShowIfEmpty)
            {
                lockMe(_localization.instance.localizedOrKey("dialog/general/button/unavailable"), GameGUI.LockReason.Error);
            }
            else
            {
                unlockMe();
            }

            if(_grayscaler != null)
            {
                _grayscaler.setGrayscaleMode(lockByReason, false, true);
            }
        }

        /// <summary>
        /// Destroys the old rows, then builds rows from the client description, which is keyed by
        /// rarity name. The booster's all_of list is searched by the hero rarity column name;
        /// one_of is used only when all_of is null. With no description, the card is left without
        /// rows.
        /// </summary>
        protected void updateChances(ProductWrapper wrapper, bool isAvatar)
        {
            _chances.transform.destroyChildren(true, item => item.name == itemName);

            Dictionary<string, string> description = wrapper.client.description;
            if (description == null)
                return;

            List<BoosterGenerateParameters> all_of = wrapper.booster.all_of;
            Dictionary<string, BoosterGenerateParameters> one_of = wrapper.booster.one_of;

            if (all_of != null)
            {
                updateChances(description, rarityName =>
                {
                    return all_of.find(parameters => parameters.hero.hero_id.column_name == rarityName);
                }, isAvatar);
            }
            else if (one_of != null)
            {
                updateChances(description, rarityName =>
                {
                    return one_of.find(pair => pair.Key == rarityName).Value;
                }, isAvatar);
            }
        }

        /// <summary>
        /// Description keys that don't parse as GOHeroRarity, or that have no booster parameters,
        /// are skipped. The shown range is the first two amount values plus the rarity's card
        /// bonus, e.g. amounts [1, 3] with bonus 2 shows "3-5". With no amounts, both ends are the
        /// bonus alone.
        /// </summary>
        private void updateChances(Dictionary<string, string> description, Func<string, BoosterGenerateParameters> getAmount, bool isAvatar)
        {
            Dictionary<GOHeroRarity, DropChance> chances = new Dictionary<GOHeroRarity, DropChance>();
            foreach (var item in description)
            {
                GOHeroRarity rarity;
                if (!item.Key.tryParseEnum(out rarity))
                    continue;

                BoosterGenerateParameters amount = getAmount(item.Key);
                if (amount == null)
                    continue;

                List<int> amounts = amount.amount;
                int min = 0;
                int max = 0;
                if (amounts != null && amounts.Count > 0)
                {
                    min = amounts[0];
                    max = amounts[1];
                }
                int bonus = BonusesHelper.getCardBonus(item.Key);

                DropChance dropChance = _chancePrefab.dupe();
                dropChance.name = itemName;

                string dropCount = string.Format("{0}-{1}", min + bonus, max + bonus);
                dropChance.set(rarity, dropCount, item.Value, isAvatar ? DropImgEnum.Avatars : DropImgEnum.Heroes);
                dropChance.gameObject.SetActive(true);

                chances[rarity] = dropChance;
            }

            // Moving each row to the end in enum order sorts the rows by rarity, whatever order
            // the description had.
            foreach (GOHeroRarity rarity in Enum.GetValues(typeof(GOHeroRarity)))
            {
                if (chances.ContainsKey(rarity))
                {
                    chances[rarity].transform.SetAsLastSibling();
                }
            }
        }

        private void clearEffect()
        {
            if (_effect == null)
                return;

            _effect.stop();
            Destroy(_effect.gameObject);
        }

        /// <summary>
        /// Clears the splash widgets and removes every buy button listener, including those added
        /// by SetEnvironment.
        /// </summary>
        protected override void OnDestroy()
        {
            clearEffect();

            if(_splashItms != null)
            {
                foreach (var splash in _splashItms)
                {
                    splash.clear();
                }
            }

            buyButton.button.onClick.RemoveAllListeners();
            base.OnDestroy();
        }

        #endregion Helpers

        protected void setRewards(RecompenseHelper content)
        {
            // The reward panel is hidden when the reward info reports the content as empty.
            _rewardContent.setRewards(content, null);

            _rewardContent.gameObject.SetActive(!RecompenseHelperInfo.getInfo(content).isEmpty);
        }

        public void Clear()
        {
        }

        public void Dispose()
        {
        }

        public abstract void generateItem(StoreEntry data);

        #region ILockableView

        /// <summary>
        /// The container is created on first use and initialised again on every lock with the buy
        /// button's parent. The lock is placed under that parent's parent and is given _image when
        /// the card has one.
        /// </summary>
        public void lockMe(string lockedText, GameGUI.LockReason reason)
        {
            locker = locker ?? new LockableContainer();
            locker.init(null, new GameObject[] { buyButton.transform.parent.gameObject });
            locker.lockMe(this, (buyButton.transform.parent).transform.parent, lockedText, _image == null ? null : new Image[] { _image }, reason);
        }

        public void unlockMe()
        {
            locker.unlockNotNull();
        }

        #endregion
    }
}
