/*
 * Opens the mercenary windows through the GUI manager, forwards their button events to the
 * mercenary model, and sends model events back to the open windows. The market list routes each
 * clicked entry to a window. The sell entry opens the prepare window, and a successful rent there
 * switches to the rent window. Market and clan entries open the market window, which loads in two
 * steps: short keys first, then hero details. Every window detaches its handlers on closing. When
 * the model reports that the event has ended, any open window is closed and a single event-over
 * message is shown.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Helpers;
using Game;
using Game.HeroCollection;
using Game.Mercenary;
using Data;
using Data.GameObjects;
using Game.Auxiliary;
using UnityEngine;

namespace GameGUI.Windows.Mercenary {
	public class MercenaryPresenter  {
		private const string LogTag = "MercenaryPresenter";
		
		private readonly ILog _log;
		private readonly IMercenaryModel _mercModel;
		private readonly IGUIManager _guiManager;
        private readonly IPlayerState _playerState;
        private readonly IHeroesLibrary _heroesLibrary;
        private readonly IHeroCollectionModel _collectionModel;

		private IMarketListView _marketList;
		private IMarketView _market;
		private MercPrepareWindow _mercPrepare;
		private MercRentHeroWindow _mercRentWindow;
		private MercRewardWindow _mercRewardWindow;
		private MercEndHeroWindow _mercEndHeroWindow;
		private IHomeThreadHelper _homeThread;

		private readonly LazyInjection<IMercenaryLibrary> _mercLibrary = new LazyInjection<IMercenaryLibrary>();

		/// <summary>
		/// Filled when the reward window opens and later handed to the end-info window, so it stays
		/// empty until openRewardWindow runs.
		/// </summary>
		private List<MercEndHeroGO> _currentEndHeroesList = new List<MercEndHeroGO>();
		/// <summary>
		/// Set by openMarket and copied into every refresh filter, so refreshes stay on the market
		/// that was opened.
		/// </summary>
		private string _currentMarketId;

		/// <summary>
		/// True after openRewardWindow and false after claimReward. It decides whether the info
		/// window shows claim or continue, and closeMercEndInfo copies it back to the reward
		/// window.
		/// </summary>
		private bool _haveClaim;
	    /// <summary>
	    /// Keeps the event-over message to at most one per opening of the market list, because
	    /// openMarketList resets it.
	    /// </summary>
	    private bool _endEventMessageShow;

		public MercenaryPresenter(
			ILog log,
			IGUIManager guiManager,
			IPlayerState playerState,
			IMercenaryModel mercModel, 
            IHeroesLibrary heroesLibrary,
            IHeroCollectionModel collectionModel,
			IHomeThreadHelper homeThread) {
			_log = log;
			_mercModel = mercModel;
            _playerState = playerState;
            _guiManager = guiManager;
            _heroesLibrary = heroesLibrary;
            _collectionModel = collectionModel;
			_homeThread = homeThread;
			// Removing before adding leaves exactly one subscription even if the handler was
			// already attached to the model.
			_mercModel.onEventEnd -= OnModelEventUpdate;
			_mercModel.onEventEnd += OnModelEventUpdate;
			_mercModel.getHireHeroes();
		}

		public void openMarketList() {

		    _endEventMessageShow = false;
			_marketList = _guiManager.loadWindow<MarketListWindow>(); 
			_marketList.onMarketClick += marketClick;

		    // setMarketList runs on every onShow, so timer, markets and counters are refreshed
		    // each time the list becomes visible.
		    _marketList.onShow += reloadMarketList;
            _marketList.show();
		}

	    public void openRewardWindow() {
			_mercRewardWindow = _guiManager.loadWindow<MercRewardWindow>();
			_mercRewardWindow.reward = _playerState.state.merc_reward.reward;
			_mercRewardWindow.show();
			_mercRewardWindow.onClaimClick += claimReward;
			_mercRewardWindow.onInfoClick += openMercEndInfo;
 			
			_currentEndHeroesList = new List<MercEndHeroGO>();
			// This is a snapshot taken when the reward window opens. openMercEndInfo shows this
			// list rather than asking the model again.
			_currentEndHeroesList = _mercModel.getMercEndHeroes();
			_haveClaim = true;
		}

		private void setMarketList() {
			_marketList.setTimer(_mercModel.getTimeLeft());
			_marketList.initMarkets(_mercModel.getAvailableMarkets());
			_marketList.setRentNum(_mercModel.currentRentCount, _mercModel.maxRentCount);
			_marketList.setHireNum(_mercModel.currentHiringCount, _mercModel.maxHiringCount);
		}

		private void reloadMarketList(object a) {
			setMarketList();
		}

		/// <summary>
		/// Market and clan entries both open the market window with their id. Sell opens the
		/// prepare window and heroes opens the rent window. Any other type does nothing.
		/// </summary>
		private void marketClick(MarketType type, string id, MarketStatus status) {
			switch (type) {
                case MarketType.sell:
					openMercPrepare();
					break;
                
                case MarketType.market:
					openMarket(id, status);
					break;
                
                case MarketType.clan:
					openMarket(id, status);
					break;
                
                case MarketType.heroes:
					openMercRentHero();
					break;
			}
		}

		private void openMercPrepare() {
			_mercPrepare = _guiManager.loadWindow<MercPrepareWindow>();
			_mercPrepare.onHeroRent += rentHero;

			// Removing before adding stops repeated opens from stacking rentSuccess, and
			// rentSuccess also unsubscribes itself after it fires.
			_mercModel.onRentSuccess -= rentSuccess;
			_mercModel.onRentSuccess += rentSuccess;

			// Price ranges requested through getPreparePrice come back on this event. It is
			// removed again in unsubscribePrepareWindow.
			_mercModel.onMercPrepareRangeLoad += priceRangeLoad;
			
			initHeroPrepareList();

			_mercPrepare.show();
			
			_mercPrepare.setTimer(_mercModel.getTimeLeft());
			_collectionModel.onHeroUpdated += onHeroUpdated;
			// On closing, the collection and model handlers are detached so they stop writing into
			// a closed window.
			_mercPrepare.onClosing += unsubscribePrepareWindow;
			_mercPrepare.setRentNum(_mercModel.currentRentCount, _mercModel.maxRentCount);
			_mercPrepare.onGetPrice += getPreparePrice;
			_mercPrepare.onCheckRecoverPrice += checkRecoverPrice;
			_mercPrepare.onStaminaRecover += recoverStamina;
		}

		private void checkRecoverPrice(PlayerHero playerHero) {
			// The window asks for the skip cost first to show its warning. onStaminaRecover then
			// performs the skip through recoverStamina.
			RecompenseHelper recompenseHelper = _collectionModel.skipRecoverPrice(playerHero);
			_mercPrepare.showStaminaWarning(recompenseHelper);
		}

		private void recoverStamina(string cardId) {
			_collectionModel.skipRecover(cardId);
		}
		
		private void openMercRentHero() {
			_mercRentWindow = _guiManager.loadWindow<MercRentHeroWindow>();
			_mercRentWindow.setTimer(_mercModel.getTimeLeft());
			// This is the number of free rent slots; for example, max 5 and current 3 gives 2.
			_mercRentWindow.diffLimit = _mercModel.maxRentCount - _mercModel.currentRentCount;
			_mercRentWindow.show();

			_mercRentWindow.onPriceChange += changePrice;
			loadMyRentInfo();

			_mercRentWindow.onRentHeroClick -= rentHeroFromMercList;
			_mercRentWindow.onRentHeroClick += rentHeroFromMercList;
			_mercRentWindow.onClosing += unsubscribeMercRentHeroWindow;
			_homeThread.executeCoroutine(sleepPerMerge());
			// With no hero available to prepare, the rent window is told to show its empty state.
			if (_mercModel.getAvailablePrepareMercsHero().Count == 0) {
				_mercRentWindow.setPrepareNothing();
			}
		}

		private void rentHeroFromMercList() {
			// The rent window is closed before the prepare window opens; rentSuccess does the
			// reverse, so only one of the two is open.
			_mercRentWindow.close(true);
			openMercPrepare();
		}

		private IEnumerator sleepPerMerge() {
			yield return null;
		}


		private void getPreparePrice(string heroId) {
			_mercModel.requestPriceRange(heroId);
		}
		
		private void priceRangeLoad(string heroId, RentPrice price) {
			_mercPrepare.setRequerement(heroId, price);
		}

		private void openMercEndInfo() {
			_mercEndHeroWindow =   _guiManager.loadWindow<MercEndHeroWindow>();
			_mercEndHeroWindow.onClosing += closeMercEndInfo;
			_mercEndHeroWindow.show();
			
			_mercEndHeroWindow.onClaimClick += claimReward;

			_mercEndHeroWindow.initHeroList(_currentEndHeroesList, _haveClaim);
			_mercEndHeroWindow.rewardNum = _playerState.state.merc_reward.reward.premium;
			// This gives the commission as a percentage; for example, a reward_coef of 0.9 gives
			// (1 - 0.9) * 100 = 10.
			_mercEndHeroWindow.comissionNum = (1f - _mercLibrary.instance.mercTemplate.reward_coef) * 100f;
		}

		private void closeMercEndInfo(object a) {
			// After a claim made inside the info window, _haveClaim is false, so the reward
			// window's claimClicked becomes true.
			_mercRewardWindow.claimClicked = !_haveClaim;
		}

		private void claimReward() {
			_mercModel.claimReward();
			_haveClaim = false;
		}

		private void rentSuccess() {
			_mercModel.onRentSuccess -= rentSuccess;
			_mercPrepare.close(true);
			openMercRentHero();
		}
		
		private void changePrice(string hero_id, int newPrice) {
			_mercModel.changePrice(hero_id, newPrice);
		}
		
		/// <summary>
		/// Builds one RentHeroGO per non-null entry of the current event's rent list, rebuilding
		/// each hero's GOHero from its stored stats. With no current event, the window receives
		/// neither a list nor a counter update.
		/// </summary>
		private void loadMyRentInfo() {
			IGOHeroFactory _goHeroFactory = TheGame.ioc.getClass<IGOHeroFactory>();
			List<RentHeroGO> _heroList = new List<RentHeroGO>();
			MercenaryEvent currentEvent = _playerState.state.merc_event;
			if (currentEvent == null) {
				return;
			}

			foreach (KeyValuePair<string, MercHeroInfo> mercHeroInfo in currentEvent.rent_list) {
				MercHeroInfo info = mercHeroInfo.Value;
				if (info != null) {
					GOHero hero = _goHeroFactory.getHero(info.hero.id, info.hero.l, info.hero.enhancement, info.hero.gear_level, info.hero.gear, info.hero.gems, info.hero.skillbooks);
					info.hero.goHero = hero;
					// The fair price comes from the hero's weight, while the min and max bounds
					// come from the server-side info.
					RentPrice rentPrice = MathHelper.getRentRange(hero.Weight);
					
					// maxFight is stamina divided by cost per battle, and currentFight subtracts
					// battles still left. For example, 100 / 20 = 5 and 2 left gives 3.
					// price_range must hold at least two entries: index 0 is the minimum and index
					// 1 the maximum.
					RentHeroGO rentHeroGo = new RentHeroGO {
						winPrice = 0,
						hero = info.hero,
						currentFight = hero.MaxStamina / _heroesLibrary.battleStaminaCost - info.battles_left,
						maxFight = hero.MaxStamina / _heroesLibrary.battleStaminaCost,
						minPrice = info.price_range[0],
						maxPrice = info.price_range[1],
						fairPrice = rentPrice.fairPrice,
						currentPrice = info.rent_price
					};

					_heroList.Add(rentHeroGo);
				}
			}
			_mercRentWindow.writeRentHeroList(_heroList);
			_mercRentWindow.setRentNum(_mercModel.currentRentCount, _mercModel.maxRentCount);
		}

		private void loadMarketMercInfo() {
			// This handler unsubscribes itself, so the first info reply builds the list once.
			// Later replies go to updMarketMercInfo, which updates the list instead of rebuilding
			// it.
			_mercModel.onMercInfoUpdate -= loadMarketMercInfo;

			// Only the initial list drops heroes whose battles_left is zero; updMarketMercInfo
			// passes the whole list.
			var infoList = _mercModel.getMercListOnMarket().Where(x => x.battles_left != 0).ToList();
			_market.initHeroList(infoList);
		    _market.defaultSort = MarketSort.cost;


		    _mercModel.onMercInfoUpdate -= updMarketMercInfo;
		    _mercModel.onMercInfoUpdate += updMarketMercInfo;
		}

		private void updMarketMercInfo() {
			var infoList = _mercModel.getMercListOnMarket();
            _market.updHeroList(infoList);
		}

		private void unsubscribePrepareWindow(IGUIView a) {
			_collectionModel.onHeroUpdated -= onHeroUpdated;
			_mercPrepare.onHeroRent -= rentHero;
			_mercModel.onRentSuccess -= rentSuccess;
			_mercPrepare.onGetPrice -= getPreparePrice;
			_mercModel.onMercPrepareRangeLoad -= priceRangeLoad;
			_mercPrepare.onCheckRecoverPrice -= checkRecoverPrice;
			_mercPrepare.onStaminaRecover -= recoverStamina;
		}
		
		private void unsubscribeMercRentHeroWindow(IGUIView a) {
			_mercRentWindow.onPriceChange -= changePrice;
		}

		/// <summary>
		/// Closing the market removes every model handler that openMarket, marketUpdate and
		/// loadMarketMercInfo attached.
		/// </summary>
		private void unsubscribeMarketWindow(IGUIView a) {
			_mercModel.onMercInfoUpdate -= loadMarketMercInfo;
			_mercModel.onMercInfoUpdate -= updMarketMercInfo;
			_mercModel.onHireSuccess -= setMarketCounters;
			_mercModel.onHireError -= showHireWrong;
			_mercModel.onMarketUpdate -= marketUpdate;
		}


		
		private void openMarket(string id, MarketStatus status) {
			_currentMarketId = id;
			_market = _guiManager.loadWindow<MarketWindow>();

			// The market counts as open only for MarketStatus.open; every other status is passed
			// as false.
			_market.setCurrentMarket(_currentMarketId, status == MarketStatus.open);
			_market.show();

			_market.OnRefresh += refreshMarket;
			_market.OnHire += hireHero;
			
			_mercModel.onMarketUpdate += marketUpdate;
			_mercModel.onHireSuccess += setMarketCounters;
			_mercModel.onHireError += showHireWrong;
			
			
			MarketFilter newFilter = new MarketFilter {
				marketId = id,
			};
			// This starts the load. The model raises onMarketUpdate, marketUpdate asks for hero
			// details, and onMercInfoUpdate delivers them to loadMarketMercInfo.
			_mercModel.getMarketShortKeys(newFilter);

			_market.onClosing += unsubscribeMarketWindow;

			_market.weight = _collectionModel.collectionWeight;
			setMarketCounters();
		}

		private void marketUpdate() {
			// This handler fires once per request, and refreshMarket subscribes it again before
			// each new key request.
			_mercModel.onMarketUpdate -= marketUpdate;
			_mercModel.onMercInfoUpdate -= loadMarketMercInfo;
			_mercModel.onMercInfoUpdate += loadMarketMercInfo;
			_mercModel.getMarketHeroesInfo();
		}

		private void setMarketCounters() {
			// _market is still null if a hire result arrives before any market window has been
			// opened.
			if (_market != null) {
				_market.setHireNum(_mercModel.currentHiringCount, _mercModel.maxHiringCount);
			}
		}

		private void showHireWrong(MercError error) {
			// Only noneBattles shows the no-hire warning; every other error shows the change-price
			// warning.
			if (error == MercError.noneBattles) {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.NoHire);
			} else {
				SimpleWarningWindow.show(SimpleWarningWindow.ResourceType.MercChangePrice);
			}
		}

		private void refreshMarket(MarketFilter filter) {
			// The filter from the window is always forced onto the market that was opened.
			filter.marketId = _currentMarketId;
			_mercModel.onMarketUpdate += marketUpdate;
			_mercModel.getMarketShortKeys(filter);
		}

		private void hireHero(HireData hireData) {
			_mercModel.hireHero(hireData.battle_count, hireData.heroName, hireData.price, hireData.holderName, hireData.market);
		}


		private void initHeroPrepareList() {
			var heroList = _mercModel.getAvailablePrepareMercsHero();
			// Sorts by rarity, then faction, then hero id through GOUtils.
			heroList.Sort(compareActivatableRarityFactionIdent);
			_mercPrepare.setModels(heroList);
		}

		/// <summary>
		/// Raised by the collection model while the prepare window is subscribed. It updates the
		/// changed hero in the prepare list and the rent counters of whichever windows exist.
		/// </summary>
		private void onHeroUpdated(PlayerHero before, PlayerHero after) {
			if (_mercPrepare != null) {
				_mercPrepare.updModels(before, after);
				_mercPrepare.setRentNum(_mercModel.currentRentCount, _mercModel.maxRentCount);
			}

			if (_mercRentWindow != null) {
				_mercRentWindow.setRentNum(_mercModel.currentRentCount, _mercModel.maxRentCount);
			}
		}

		private int compareActivatableRarityFactionIdent(PlayerHero first, PlayerHero second) {
			return GOUtils.compareRarityFactionIdent(first.goHero.Rarity, second.goHero.Rarity, 
				first.goHero.Faction, second.goHero.Faction, 
				first.id, second.id);
		}

		private void rentHero(string heroId, int price) {
			_mercModel.rentHero(heroId, price);
		}

        /// <summary>
        /// Acts only when the model says the event is no longer active. Each active window is
        /// closed together with the windows under it: the market and prepare windows also close the
        /// list, and the rent window also closes the list and prepare windows.
        /// </summary>
        private void OnModelEventUpdate() {
            if (!_mercModel.isEventActive()) {
                if (_marketList != null && _marketList.isActive) {
                    _marketList.close(true);
                    if (!_endEventMessageShow) {
                        _endEventMessageShow = true;
                        MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message");
                    }                    
                }
                
                if(_market != null && _market.isActive) {
                    if (_marketList != null) {
                        _marketList.close(true);
                    }
                    _market.close(true);
                    if (!_endEventMessageShow) {
                        _endEventMessageShow = true;
                        MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message");
                    }
                }
                
                if (_mercPrepare != null && _mercPrepare.isActive) {
                    if (_marketList != null) {
                        _marketList.close(true);
                    }
                    _mercPrepare.close(true);
                    if (!_endEventMessageShow) {
                        _endEventMessageShow = true;
                        MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message");
                    }
                }
                
                if (_mercRentWindow != null && _mercRentWindow.isActive) {
                    if (_marketList != null) {
                        _marketList.close(true);
                    }
                    if (_mercPrepare != null) {
                        _mercPrepare.close(true);
                    }
                    _mercRentWindow.close(true);
                    if (!_endEventMessageShow) {
                        _endEventMessageShow = true;
                        MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message");
                    }
                }
            }
        }
	}
}
