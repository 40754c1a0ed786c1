/*
 * Drives the faction event window. The constructor loads and shows it in a loading state until the
 * model's first data update. At that point initViewOnUpdate fills the view and hands later updates
 * to updateView. Showing the window sends getChanged, and each update refetches store offers and
 * refreshes the timer, info and reward buttons. When the event is no longer available, updateView
 * closes the window, with a message if it is on screen. Button presses go to the model or the
 * store model, and closing unsubscribes and disposes the store model.
 */
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Store;
using System.Collections.Generic;
using System.Linq;

namespace GameGUI.Windows.FactionEvent
{
    public class FactionEventPresenter
    {
        private readonly IGUIManager _guiManager;
        private readonly Game.FactionEvent.IFactionEventModel _model;
        private readonly IPlayerState _playerState;

        /// <summary>
        /// One dictionary per reward that has a real-money offer; it is filled with product id to
        /// product only once the store answers.
        /// </summary>
        private List<Dictionary<string, ProductWrapper>> _offerProducts = new List<Dictionary<string, ProductWrapper>>();
        private IFactionEventView _view;
        private StoreScreenModel _storeScreenModel;

        public FactionEventPresenter(IGUIManager guiManager, Game.FactionEvent.IFactionEventModel model, IPlayerState playerState)
        {
            _playerState = playerState;
            _model = model;
            _guiManager = guiManager;
            // Created here and disposed in shutDown when the window closes.
            _storeScreenModel = Core.IoCHelper.instantiate<StoreScreenModel>();
            showView();
        }

        private GOFactionEvent faction_event
        {
            get
            {
                return _model.faction_event;
            }
        }

        private void showView()
        {
            _view = _guiManager.loadWindow<FactionEventWindow>();

            _view.onShown += getChanged;
            _view.onClosed += shutDown;
            _view.onClaim += onClaim;
            _view.onBuy += onBuy;
            _view.onBuyReal += onBuyReal;

            // The first data update finishes initialisation; until then the view stays in its
            // loading state.
            _model.onDataUpdate += initViewOnUpdate;
            // Reads the event and its tier directly, so an available event must exist when the
            // presenter is created.
            _view.show(getInfoWrapper().faction.ToString());
            _view.updateTimer(_model.faction_event.expired_at);
            _view.updateLoading(true);
        }

        private void initViewOnUpdate()
        {
            // Unsubscribing first makes initialisation run once; after that every update goes to
            // updateView.
            _model.onDataUpdate -= initViewOnUpdate;
            _view.updateLoading(false);
            _model.onDataUpdate += updateView;

            _view.init(getInfoWrapper());
            updateView();
        }

        private void getChanged(GUIDialog a)
        {
            _model.getChanged((recompenseHandle)=>
            {
                // The handle is disposed immediately; the presenter makes no other use of the
                // recompense.
                recompenseHandle.Dispose();
            });
        }

        /// <summary>
        /// Rebuilt on every call from the current event, the offers gathered so far and the
        /// matching tier settings.
        /// </summary>
        private FactionEventInfoWrapper getInfoWrapper()
        {
            GOHeroFaction faction = faction_event.getFaction();
            FactionEventInfoWrapper result = new FactionEventInfoWrapper(
                    faction_event.cur_milestone,
                    faction,
                    faction_event.tier.milestones,
                    faction_event.counters,
                    faction_event.tier.rewards,
                    _offerProducts,
                    _model.getCurrentSettings());
            return result;
        }

        /// <summary>
        /// Replaces the offer list on each update. Each dictionary is added before the asynchronous
        /// store callback fills it, so a purchase works only after the store has answered. Each
        /// answer refreshes the reward buttons. Rewards without a real-money offer get no entry, so
        /// list positions do not follow reward indexes.
        /// </summary>
        private void getOffers()
        {
            _offerProducts = new List<Dictionary<string, ProductWrapper>>();

            List<GOFactionRewardData> rewards = _model.faction_event.tier.rewards;
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].offer_for_real == null)
                    continue;

                OfferData offer = rewards[i].offer_for_real;
                // Captured per iteration so each callback matches its own product id.
                string id = offer.product_id;
           
                Dictionary<string, ProductWrapper> dict = new Dictionary<string, ProductWrapper>();
                _storeScreenModel.getOffer(offer, (products) =>
                {
                    foreach (ProductWrapper product in products)
                    {
                        if (product.productId == id)
                        {
                            dict[id] = product;
                            break;
                        }
                    }
                    updateRewards();
                }, null);

                _offerProducts.Add(dict);
            }
        }

        private void updateView()
        {
            if (!_model.isEventAvalible())
            {
                if (_view != null)
                {
                    if (_view.isShowed)
                    {
                        // Its not a good sollution, but i dont know how to close warning properly
                        if (_guiManager.currentWindow is SimpleWarningWindow)
                        {
                            // An open SimpleWarningWindow on top is closed first so the event-over
                            // message can be shown.
                            _guiManager.currentWindow.close(true);
                        }

                        // Confirming the message closes the view; a view that is not on screen is
                        // closed directly.
                        MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message", _view.close, false);
                    }
                    else
                    {
                        _view.close();
                    }
                }
                   
                return;
            }
            
            // Offers are fetched again on each update, replacing the previous list.
            getOffers();
            _view.updateTimer(_model.faction_event.expired_at);
            _view.updateInfo(getInfoWrapper());
            updateRewards();
        }

        private void updateRewards()
        {
            if (_view != null && faction_event != null)
            {
                // The three button states come straight from the event: free reward present,
                // premium offer not bought, real-money offer not bought.
                _view.updateRewardsState(new FactionEventRewardState(faction_event.freeRewardAvalible, faction_event.premRewardAvalible, faction_event.offerRewardAvalible));
            }
        }

        private void shutDown(IGUIView a)
        {
            // Both handlers are removed because the window may close before or after the first
            // update swapped them.
            _model.onDataUpdate -= initViewOnUpdate;
            _model.onDataUpdate -= updateView;
            _storeScreenModel.Dispose();
        }

        private void onClaim()
        {
            _model.claimFreeReward();
        }

        private void onBuy()
        {
            _model.buyReward();
        }

        private void onBuyReal(string productId)
        {
            // Takes the first offer dictionary holding the id; nothing happens when the store has
            // not answered yet.
            Dictionary<string, ProductWrapper> offer = _offerProducts.FirstOrDefault(d => d.ContainsKey(productId));
            if(offer != null && offer.ContainsKey(productId))
            {
                _storeScreenModel.purchase(offer[productId]);
            }
        }
    }
}
