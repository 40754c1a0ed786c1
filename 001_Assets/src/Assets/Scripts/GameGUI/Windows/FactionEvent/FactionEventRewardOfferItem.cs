/*
 * Shows one reward slot of the faction event window and switches it between locked, claimed,
 * paid-offer and free-claim states. The owner calls setEnvironment to wire the claim and buy
 * buttons to a callback, then calls setData whenever the tab or state changes. setData hides every
 * button first and then shows at most one. Offer splash widgets are created under _splashGo and
 * kept in a list so they can be destroyed on the next setProduct or on destroy. A purchase
 * subscribes to dispatcher success and error events, and either outcome removes both listeners.
 */
using Core;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Store;
using GameGUI.Notification;
using GameGUI.Other;
using GameGUI.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventRewardOfferItem : GUIView
    {
        private const string LogTag = nameof(FactionEventRewardOfferItem);
        [SerializeField] private Grayscaler _grayscaler;
        [SerializeField] private GameObject _splashGo;
        [SerializeField] private FactionEventRewardItem _primaryItem;
        [SerializeField] private FactionEventRewardItem _secondaryItem;
        [SerializeField] private GameObject _claimed;
        [SerializeField] private Button _claimBtn;
        [SerializeField] private PayElement _buyBtn;
        [SerializeField] private Button _lockBtn;

        protected LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();
        protected LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private List<OfferSplash> _splashOffer = new List<OfferSplash>();

        protected override void Awake()
        {
            base.Awake();
            _lockBtn.onClick.RemoveAllListeners();
            // Listeners are cleared first so the tooltip, anchored to the lock button itself, is
            // the only handler.
            _lockBtn.onClick.AddListener(() => Tooltip.show(new Tooltip.Settings { appendToGO = _lockBtn.gameObject, state = "faction_event_reward_lock" }, _lockBtn.transform));
            _claimBtn.gameObject.notifyMeAboutNoCount(NotificationType.FactionEventReward);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroys any offer splash widgets this item created.
            clearSplashes();
        }

        /// <summary>
        /// Both the claim and buy paths call the same callback; claim listeners are replaced, while
        /// the buy handler is appended with +=.
        /// </summary>
        public void setEnvironment(Action onBuyButton)
        {
            _claimBtn.onClick.RemoveAllListeners();
            _claimBtn.onClick.AddListener(() =>
            {
                onBuyButton?.Invoke();
                // Hides the claim button right after use so it can't be pressed again before the
                // next setData.
                _claimBtn.gameObject.SetActive(false);
            });

            _buyBtn.onClickedCheckSuccess += () =>
            {
                onBuyButton?.Invoke();
                // Waits for the purchase outcome; both handlers remove both listeners, and only an
                // error re-enables the buy button.
                _eventDispatcher.instance.addEventListener("purchase_error", purchaseError);
                _eventDispatcher.instance.addEventListener("purchase_success", purchaseSuccess);
                // Disabling the pay element blocks repeat purchases until purchaseError turns it
                // back on.
                _buyBtn.enabled = false;
            };
        }

        public void setData(RewardItemWrapper data, bool isClaimed, bool isLocked, bool isCurrent)
        {
            // Starting from all buttons hidden lets the branch below alone decide which one is
            // visible.
            offBtns();

            // Order of priority: locked, claimed, real-money product, in-game price, then a
            // non-empty free reward; e.g. a locked slot with a product shows only the lock button.
            // When no case matches, no button shows.
            if (isLocked) _lockBtn.gameObject.SetActive(true);
            else if (isClaimed) _claimed.gameObject.SetActive(true);
            else if (data.product != null) setProductPrice(data.product.Value);
            else if (data.price != null) setPrice(data.price);
            else if (data.reward != null && !RecompenseHelperInfo.getInfo(data.reward).isEmpty) setClaimable();

            // Reward icons and product splashes are set whichever button state was chosen above.
            setReward(data.reward);
            if (data.product != null)
                setProduct(data.product.Value);

            // Greys the slot only when it is locked and not flagged as current.
            _grayscaler.setGrayscaleMode(isLocked && !isCurrent, true, true);
        }

        /// <summary>
        /// A null or empty reward returns early and leaves both items unchanged. Inventory goes to
        /// the primary item, with premium currency on the secondary item if it exists; without
        /// inventory, premium goes to the primary item. The secondary item ends visible only in the
        /// inventory-plus-premium case.
        /// </summary>
        private void setReward(RecompenseHelper reward)
        {
            if (reward == null) return;
            var rewardInfo = RecompenseHelperInfo.getInfo(reward);
            if (rewardInfo.isEmpty) return;

            var showSecondary = false;
            if (rewardInfo.hasInventory)
            {
                _primaryItem.setInventory(reward.inventory);
                if (_secondaryItem != null && reward.premium > 0)
                {
                    showSecondary = true;
                    _secondaryItem.setCurrency(reward.premium);
                }
            }
            else if (reward.premium > 0)
            {
                _primaryItem.setCurrency(reward.premium);
            }
            if (_secondaryItem != null)
                _secondaryItem.gameObject.SetActive(showSecondary);
        }

        private void setPrice(RecompenseHelper price)
        {
            _buyBtn.gameObject.SetActive(true);
            // The pay element is reset before the in-game cost is assigned.
            _buyBtn.reInit();
            _buyBtn.required = price;
        }

        private void setProductPrice(ProductWrapper product)
        {
            // The button shows the store's formatted price string instead of a numeric cost.
            var price = string.Empty;
            price = product.product.formatedPrice;

            _buyBtn.gameObject.SetActive(true);
            _buyBtn.reInit();
            _buyBtn.requiredMoney = price;
        }

        private void setProduct(ProductWrapper product)
        {
            // Items without a splash container skip splashes entirely.
            if (_splashGo == null)
                return;

            // Old splashes are removed first so repeated setData calls don't pile up widgets.
            clearSplashes();

            // When the offer has no splashes, a discount splash built from discount_rate is
            // assigned as its splash list; e.g. a rate of 30 gives the text 30% and OFF! on two
            // lines.
            if ((product.offer.client.splashes?.Count ?? 0) == 0)
            {
                var temp = new SplashData()
                {
                    color = SplashColorSet.Action,
                    anchor = new List<float>() { -40f, -40f },
                    image = "discount",
                    scale = 1f,
                    text = $"<size=+20>{product.offer.client.discount_rate}%\n<size=-10>OFF!",
                };
                product.offer.client.splashes = new List<SplashData> { temp };
            }

            foreach (var data in product.offer.client.splashes)
            {
                // Each splash widget is loaded under _splashGo and tracked in the list before it
                // is initialised with its data.
                var splashOffer = guiLoader.instance.loadWidget<OfferSplash>(_splashGo.transform, false);
                _splashOffer.Add(splashOffer);
                splashOffer.init(data, 0.75f);
            }
        }

        private void setClaimable()
        {
            offBtns();
            _claimBtn.gameObject.SetActive(true);
        }

        private void offBtns()
        {
            _claimBtn.gameObject.SetActive(false);
            _buyBtn.gameObject.SetActive(false);
            _claimed.gameObject.SetActive(false);
            _lockBtn.gameObject.SetActive(false);
        }

        private void clearSplashes()
        {
            if (_splashOffer.Any())
            {
                foreach (var childSplashOffer in _splashOffer)
                {
                    childSplashOffer.clear();
                    Destroy(childSplashOffer.gameObject);
                }
            }
            _splashOffer.Clear();
        }

        /// <summary>
        /// On success only the listeners are removed; the buy button stays disabled.
        /// </summary>
        private void purchaseSuccess(object a)
        {
            _eventDispatcher.instance.removeEventListener("purchase_error", purchaseError);
            _eventDispatcher.instance.removeEventListener("purchase_success", purchaseSuccess);
        }

        /// <summary>
        /// On failure both listeners are removed and the buy button is enabled again for another
        /// attempt.
        /// </summary>
        private void purchaseError(object a)
        {
            _eventDispatcher.instance.removeEventListener("purchase_error", purchaseError);
            _eventDispatcher.instance.removeEventListener("purchase_success", purchaseSuccess);
            _buyBtn.enabled = true;
        }
    }
}
