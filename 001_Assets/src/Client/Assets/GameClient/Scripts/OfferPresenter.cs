/*
 * Runs one offer from choosing its window through purchase and analytics. showView turns Auto into
 * Pack or Simple, loads the matching window, and hooks its close to dispose the store model and
 * call shutdown. It then asks the store model for products asynchronously. The reply builds the
 * single-item or pack view only if that window is still the current one. Each view fills
 * OfferItemData with price strings and with click and purchase closures that report shop_funnel
 * stat events through offerStat. shutdown notifies onShutdown subscribers once and then drops
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game;
using Game.Offers;
using Game.Stat;
using Game.Store;
using Helpers;

using UnityEngine;
using UnityEngine.Events;


namespace GameGUI
{
    public class OfferPresenter
    {
        private const string LogTag = "OfferPresenter";
        
        /// <summary>
        /// Auto is resolved from the offer's is_pack flag; Chest and PowerUp are used only when
        /// asked for explicitly.
        /// </summary>
        public enum Types
        {
            Auto,
            Simple,
            Pack,
            Chest,
            PowerUp
        }


        /// <summary>
        /// Set only by the single-item purchase callback; pack purchases report to the pack window
        /// instead.
        /// </summary>
        private bool _hasPurchased;

        private readonly LazyInjection<IStat> _stat = new LazyInjection<IStat>();
        private readonly IOfferModel _offerModel;
        private readonly ILog _log;
        private readonly IGUIManager _guiManager;
        
        /// <summary>
        /// Starts at construction time. showOneItemView resets it, but the pack view does not, so
        /// pack timings count from construction.
        /// </summary>
        private float _offerWindowOpenTime = Time.time;
        private OfferWindow _offerWindow;
        private OfferData _offerData;
        private PlayerHero _referenceHero;

        public bool isOpen { get { return _offerWindow != null && _offerWindow.isShowed; } }
        public bool hasPurchased { get { return _hasPurchased; } }
        public event Action<OfferPresenter> onShutdown;

        public OfferPresenter(IOfferModel offerModel, ILog log, IGUIManager guiManager, OfferData offerData, PlayerHero referenceHero = null)
        {
            _offerModel = offerModel;
            _log = log;
            _guiManager = guiManager;
            _offerData = offerData;
            _referenceHero = referenceHero;
        }

        /// <summary>
        /// With a window, closing it is expected to reach shutdown through the onClosed handler
        /// hooked in showView; without one, shutdown is called directly, so onShutdown can fire in
        /// both cases.
        /// </summary>
        public void close()
        {
            if (_offerWindow != null)
            {
                _offerWindow.close(true);
            }
            else
            {
                shutdown();
            }
        }

        public void showView(Types type, bool isAutoOpen = false)
        {
            if (type == Types.Auto)
            {
                type = _offerData.is_pack ? Types.Pack : Types.Simple;
            }
            // A store model is created for each showView call and disposed when the window closes.
            var storeScreenModel = IoCHelper.instantiate<StoreScreenModel>();
            _offerWindow = loadWindow(type);
            _offerWindow.onClosed += _ =>
            {
                storeScreenModel.Dispose();
            };
            _offerWindow.onClosed += _ =>
            {
                shutdown();
            };

            // Products arrive later through the callback; by then the player may have opened
            // something else.
            storeScreenModel.getOffer(_offerData, products =>
                {
                    // Another window replaced this one before the products arrived, so the offer
                    // gives up and shuts down.
                    if (_offerWindow != _guiManager.currentWindow as OfferWindow)
                    {
                        _log.LogError(LogTag, "failed to show offer window in time, another window opened");
                        close();
                        return;
                    }

                    if (!_offerData.is_pack)
                    {
                        // Only a Simple view records the offer as seen; Chest and PowerUp windows
                        // do not.
                        showOneItemView(storeScreenModel, products, isAutoOpen, type == Types.Simple);
                    }
                    else
                    {
                        ShowPackView(storeScreenModel, products, isAutoOpen);
                    }
                }, null
            );
        }

        private OfferWindow loadWindow(Types type)
        {
            switch (type)
            {
                case Types.Simple:
                    return _guiManager.loadWindow<OfferWindow>();
                case Types.Pack:
                    return _guiManager.loadWindow<OfferPackWindow>();
                case Types.Chest:
                    return _guiManager.loadWindow<OfferChestWindow>();
                case Types.PowerUp:
                    return _guiManager.loadWindow<OfferPowerUpWindow>();
            }

            _log.LogErrorFormat(LogTag, "unknown window type: {0}", type);
            return null;
        }

        private void showOneItemView(StoreScreenModel storeScreenModel, IList<ProductWrapper> products, bool isAutoOpen, bool saveSeen)
        {
            // A nullable struct is used so "no match" can be told apart; the first product whose
            // id equals the offer's product_id wins.
            ProductWrapper? offerWrapper = null;
            for (int i = 0; i < products.Count; ++i)
            {
                if (products[i].productId == _offerData.product_id)
                {
                    offerWrapper = products[i];
                    break;
                }
            }

            if (!offerWrapper.HasValue)
            {
                _log.LogError(LogTag, "failed to obtain offer product!!!");
                close();
                return;
            }

            // Reports a buy click with the seconds elapsed since the window opened, and whether
            // the window is unlocked.
            UnityAction statAction = () => offerStat("buy_click", offerWrapper.Value.id, offerWrapper.Value.itemIdent, !_offerWindow.isLocked, Time.time - _offerWindowOpenTime);

            // yes_click is sent right after the purchase starts, whatever its result. On
            // completion, the window closes only if its closeOnPurchase is set, which is true for
            // the power-up window.
            Action purchaseAction = () => 
                {
                    storeScreenModel.purchase(offerWrapper.Value, null, () =>
                    {
                        _hasPurchased = true;
                        if (_offerWindow != null && _offerWindow.closeOnPurchase) close();
                    });
                    offerStat("yes_click", offerWrapper.Value.id, offerWrapper.Value.itemIdent, !_offerWindow.isLocked, Time.time - _offerWindowOpenTime);
                };

            // The open time is reset before the close handler is hooked and the window is shown,
            // so offer_closed measures time on screen from here.
            _offerWindowOpenTime = Time.time;
            _offerWindow.onClosed += _ => offerStat("offer_closed", offerWrapper.Value.id, offerWrapper.Value.itemIdent, !_offerWindow.isLocked, Time.time - _offerWindowOpenTime);

            var formatedPrice = string.Empty;
            formatedPrice = offerWrapper.Value.product.formatedPrice;
            var (discountRate, price) = (offerWrapper.Value.offer.client.discount_rate, offerWrapper.Value.product.price);
            var beforeDiscountFormatedPrice = MathHelper.getBeforeDiscountFormatedPrice(formatedPrice, price, discountRate);
            var offerItemData = new OfferItemData {
                formatedPrice = formatedPrice,
                beforeDiscountFormatedPrice = beforeDiscountFormatedPrice,
                statAction = statAction,
                purchaseAction = purchaseAction
            };

            _offerWindow.show(false, offerWrapper.Value.offer, offerItemData, _referenceHero);
            // The open event carries no time on screen; the auto-open flag only changes the step
            // name.
            offerStat(isAutoOpen ? "offer_auto_open" : "offer_open", offerWrapper.Value.id, offerWrapper.Value.itemIdent, !_offerWindow.isLocked);
            if (saveSeen)
            {
                _offerModel.userSeenOffer = OfferSaveData.fromOfferData(offerWrapper.Value.offer);
            }
        }

        private void ShowPackView(StoreScreenModel storeScreenModel, IList<ProductWrapper> products, bool isAutoOpen)
        {
            // A product belongs to the pack when it matches the offer id and its option is one of
            // the offer's option keys.
            List<ProductWrapper> offerWrappers = new List<ProductWrapper>();
            for (int i = 0; i < products.Count; ++i)
            {
                if (_offerData.id == products[i].id &&
                    _offerData.options.Any(o => o.Key == products[i].option))
                {
                    offerWrappers.Add(products[i]);
                }
            }

            if (offerWrappers.Count == 0)
            {
                _log.LogError(LogTag, "failed to obtain offer_pack products!!!");
                close();
                return;
            }

            // Keyed by option name; a second product with the same option would make Add throw.
            Dictionary<string, OfferItemData> offerItemDatas = new Dictionary<string, OfferItemData>();
            foreach (var offerWrapper in offerWrappers)
            {
                var formatedPrice = string.Empty;
                formatedPrice = offerWrapper.product.formatedPrice;
                var (optionDiscount, price) = (offerWrapper.offer.client.options[offerWrapper.option].discount_rate, offerWrapper.product.price);
                var beforeDiscountFormatedPrice = MathHelper.getBeforeDiscountFormatedPrice(formatedPrice, price, optionDiscount);
                var offerItemData = new OfferItemData{
                    formatedPrice = formatedPrice,
                    beforeDiscountFormatedPrice = beforeDiscountFormatedPrice
                };
                // The foreach variable is fresh for each pass, so each closure reports and buys
                // its own option.
                offerItemData.statAction = () => offerStat("buy_click", offerWrapper.id, offerWrapper.itemIdent, !_offerWindow.isLocked, Time.time - _offerWindowOpenTime, offerWrapper.option);

                    offerItemData.purchaseAction = () => {
                        // A pack purchase does not close the window; the window is told which
                        // option was bought.
                        storeScreenModel.purchase(offerWrapper, null, () =>
                            {
                                if (_offerWindow != null)
                                {
                                    ((_offerWindow as OfferPackWindow)).onPurchaseComplete(offerWrapper.option);
                                }
                            }
                        );
                        offerStat("yes_click", offerWrapper.id, offerWrapper.itemIdent, !_offerWindow.isLocked, Time.time - _offerWindowOpenTime, offerWrapper.option);
                    };

                offerItemDatas.Add(offerWrapper.option, offerItemData);
            }
            (_offerWindow as OfferPackWindow).showPack(false, offerWrappers[0].offer, offerItemDatas, OfferSaveData.fromOfferData(offerWrappers[0].offer).equals(_offerModel.userSeenOffer));
            offerStat(isAutoOpen ? "offer_auto_open" : "offer_open", offerWrappers[0].offer.id, offerWrappers[0].itemIdent, !_offerWindow.isLocked);
            _offerModel.userSeenOffer = OfferSaveData.fromOfferData(offerWrappers[0].offer);
        }

        private void shutdown()
        {
            if (onShutdown != null)
            {
                // onShutdown is cleared after invoking, so a later close or window close does not
                // notify subscribers a second time.
                onShutdown.Invoke(this);
                onShutdown = null;
            }
        }

        /// <summary>
        /// Builds one shop_funnel event with fixed deal, ident, availability, step and category
        /// fields. time_on_screen is added only when given, and option only when it is non-empty.
        /// </summary>
        private void offerStat(string step, string offerId, string offerIdent, bool isAvailable, float? timeOnScreen = null, string option = null)
        {
            var ev = new StatEvent(StatEventType.shop_funnel, new List<EventField>());
            ev.customFields.Add(new EventField("deal_id", EventFieldType.td16, offerId));
            ev.customFields.Add(new EventField("offer_ident", EventFieldType.s, offerIdent));
            ev.customFields.Add(new EventField("is_available", EventFieldType.ui8, isAvailable ? 1 : 0));
            ev.customFields.Add(new EventField("step", EventFieldType.pd16, step));
            ev.customFields.Add(new EventField("category", EventFieldType.td16, "offer"));
            if (timeOnScreen != null)
            {
                ev.customFields.Add(new EventField("time_on_screen", EventFieldType.ui16, (float)timeOnScreen));
            }
            if (!String.IsNullOrEmpty(option))
            {
                ev.customFields.Add(new EventField("option", EventFieldType.s, option));
            }
            _stat.instance.sendEvent(ev, StatFieldsName.FieldGroups.fb_analytics);
        }
    }
}
