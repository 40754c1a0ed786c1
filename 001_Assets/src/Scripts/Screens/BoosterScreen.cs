/*
 * Drives the booster reveal screen. The presenter takes a queue of boosters, subscribes a close
 * handler and runs a coroutine that dequeues each booster and opens it through the booster model
 * if needed. The coroutine then steps the view through the chest, avatar, currency and hero
 * reveals, pausing on nested waits that end on a continue click or a condition. Helper methods
 * share _showingBooster and the remaining queue to compute the hero experience shown before the
 * rewards land. When a revealed hero has a matching power-up offer, an OfferPresenter is opened
 * and the coroutine waits for it to close before going on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Common;
using Data.GameObjects;
using Game;
using Game.Quest;
using Game.Inventory;
using Game.Auxiliary;
using Platform;
using Core;
using System.Linq;

namespace GameGUI.Screens
{
	public class BoosterScreenPresenter
	{
		const string LogTag = "BoosterScreenPresenter";

		readonly ILog _log;
		readonly Data.ILocalization _localization;
		readonly IGUIManager _guiManager;
		readonly IBoosterScreenView _view;
		readonly IPlayerState _playerState;
		readonly IGameEffects _gameEffects;
		readonly IHomeThreadHelper _homeThread;
        readonly IHeroesLibrary _heroesLibrary;
	    readonly Game.HeroCollection.IHeroCollectionModel _heroCollectionModel;
	    readonly IGOHeroFactory _goHeroFactory;
	    readonly IBoosterScreenModel _boosterScreenModel;

		/// <summary>
		/// Booster the coroutine is revealing right now; it is replaced on each dequeue.
		/// </summary>
		BoosterWrapper _showingBooster;
		/// <summary>
		/// Experience that the still-queued boosters will add to the offered hero, set in
		/// createOffer.
		/// </summary>
		int _nextBoostersExp;

		public BoosterScreenPresenter(
			ILog log,
			Data.ILocalization localization,
			IGUIManager guiManager,
			IPlayerState playerState,
			IGameEffects gameEffects,
			IHomeThreadHelper homeThread,
			IBoosterScreenView view,
		    ISimpleLibrary<Game.Avatar.AvatarTemplate> avatarLibrary,
            IHeroesLibrary heroesLibrary,
            Game.HeroCollection.IHeroCollectionModel heroCollectionModel,
			IGOHeroFactory goHeroFactory,
		    IBoosterScreenModel boosterScreenModel)
		{
			_log = log;
			_guiManager = guiManager;
			_homeThread = homeThread;
			_playerState = playerState;
			_gameEffects = gameEffects;
			_localization = localization;
            _heroesLibrary = heroesLibrary;
		    _heroCollectionModel = heroCollectionModel;
		    _goHeroFactory = goHeroFactory;
		    _boosterScreenModel = boosterScreenModel;

			_view = view;
			_view.closeButton = false;
            _view.init();
		}

		public void showBoosterItems(Queue<BoosterWrapper> boosters)
		{
			// The snapshot is taken before the coroutine starts dequeuing, so the close handler
			// can still dispose every opened booster of this call, including ones already removed
			// from the queue.
			var boostersArray = boosters.ToArray();
			_view.onAskClose += () =>
			{
				boostersArray.executeForAll(booster => 
				{
					if (booster.isOpened)
					{
						booster.handle.Dispose();
					}
				});
				
				// Until the tutorial is finished, closing fades out and closes the view instead of
				// returning to a previous screen.
				var tutorialFinished = _playerState.state.getGlobalFlag(GlobalFlags.tutorial_finished);
				if (tutorialFinished)
					_guiManager.openPreviousScreen(new[] { nameof(BattleScreen) });
				else
					_gameEffects.showFader(true, null, _view.close);

	            // Drops the hero-update subscription in case the screen is closed while an offer
	            // is showing.
	            _heroCollectionModel.onHeroUpdated -= refreshPlayerHero;
			};

			// Releases the input block placed under the BoosterScreen sender, such as the one
			// BoosterScreenWaiter sets before it opens this screen.
			_gameEffects.unblockInput(BlockSender.BoosterScreen);
			_homeThread.executeCoroutine(showBoostersCoroutine(boosters), _view.onAskClose);
		}
		
		/// <summary>
		/// Card-reveal flow with no booster queue: continue presses start the view's card
		/// animation, and closing returns to the previous screen.
		/// </summary>
		public void showCardItems()
		{
			_gameEffects.unblockInput(BlockSender.BoosterScreen);
			_view.onAskClose += () =>
			{
				_guiManager.openPreviousScreen(new[] { nameof(BattleScreen) });
			};
			_view.continueButtonState = "continue";
			_view.onCardEventContinue += _view.startCardsAnimation;
		}

		IEnumerator showBoostersCoroutine(Queue<BoosterWrapper> boosters)
		{
			// Reports caught exceptions; the index marks the stage that failed: 0 setup, 1 opening
			// the chest, 2 view cleanup, 3 currency reward, 4 hero presentation.
			Action<int, Exception> send = (index, ex) => 
			{
				Flogs.SendErrorToFlog("BoosterScreenError", new string[] { "Error", "Index ", index.ToString(), ex.ToString() });
			};
			
			// Replaced for each booster by the flag closure from boosterPresenter, which the
			// continue waits below poll.
			var chestOpened = new Func<bool>(() => true);
			var hasCurrency = false;
			var hasAvatars = false;
			OfferData offerData = null;

			while(boosters.Count > 0)
			{
				try
				{
					_view.continueButtonState = "open_chest";
					_showingBooster = boosters.Dequeue();
				}
				catch(Exception ex)
				{
					send(0, ex);
				}

				var error = false;

				// Boosters that are already open skip the model call. If opening fails, the error
				// flag ends the wait below and the loop moves on to the next booster.
				if (!_showingBooster.isOpened)
				{
					_boosterScreenModel.openBooster(_showingBooster, 
						handle => {}, 
						errorString =>
						{
							_log.LogErrorFormat(LogTag, "Open booster error: {0}", errorString);
							error = true;
						});
				}

				yield return new WaitForCondition(() => _showingBooster.isOpened || error);

				if(error)
					continue;

				try
				{
					var handle = _showingBooster.handle;
					hasCurrency = handle.recompense.getInfo().hasCurrency;
					hasAvatars = _showingBooster.avatar_template != null;
					offerData = getOfferData(_showingBooster.heroes);//this offer will be shown 

					_view.toggleTitleCurrency(hasCurrency);
					
					// The display id is the first non-empty of imitateBoosterId, chestId and
					// boosterId; for example, an empty imitate id with chestId set shows the chest
					// id.
					var boosterId = !string.IsNullOrEmpty(_showingBooster.imitateBoosterId) ?
						_showingBooster.imitateBoosterId :
						(!string.IsNullOrEmpty(_showingBooster.chestId) ? _showingBooster.chestId : _showingBooster.boosterId);

					chestOpened = boosterPresenter(new BoosterParams
					{
						boosterId = boosterId,
						isAvatarBooster = hasAvatars,
						existAvatar = hasCurrency, //if the currency exist, the avatar exist too
						hasOffer = offerData != null //if this offer exist, it will be shown now
					});
				}
				catch(Exception ex)
				{
					send(0, ex);
				}

				yield return new ContinueClickOrCondition(_view, chestOpened);

				// If continue was pressed before the view reported the chest open, the chest is
				// forced open. Avatar boosters then show the avatar and lock closing before the
				// next wait.
				if (!chestOpened())
				{
					try
					{
						_view.openChest();
					}
					catch(Exception ex)
					{
						send(1, ex);
					}

					if (hasAvatars)
					{
						_view.presentAvatar(_showingBooster.avatar_template, _showingBooster.handle);
						_view.continueButtonState = "exit";
						_view.lockStateClose(true);
					}
	
					yield return new ContinueClickOrCondition(_view, chestOpened);
				}
				
				try
				{
					_view.clean();
					_view.closeButton = true;
					_view.continueButtonState = hasAvatars ? 
						"exit" :
						"continue";
				}
				catch(Exception ex)
				{
					send(2, ex);
				}
			
				// Only boosters without an avatar go on to the currency and hero reveals.
				if(!hasAvatars)
				{
					if(hasCurrency)
					{
						try
						{
							// Currency rewards are shown in the world at the chest position at 1.5
							// times scale. A click is awaited here only when heroes follow;
							// otherwise the wait at the end of the booster covers it.
							var rewardBlender = RewardBlender.load();
							rewardBlender.transform.localScale *= 1.5f;
							rewardBlender.showWorld(_view.chestRewardBlenderPosition, _showingBooster.handle.recompense);
							_showingBooster.handle.Dispose();
						}
						catch(Exception ex)
						{
							send(3, ex);
						}

						if (_showingBooster.heroes.Count > 0)
							yield return new ContinueClick(_view);
					}

					var heroesCount = _showingBooster.heroes.Count;

					if(heroesCount > 0)
						_view.closeButton = false;
					
					// Waits for a click between heroes but not after the last one; with 3 heroes
					// the loop waits twice and the final wait of the booster covers the third.
					foreach (var heroItem in _showingBooster.heroes)
					{
						try
						{
							_view.presentHero(updateCurrentHeroCount(boosters, heroItem));
							_showingBooster.handle.Dispose();
						}
						catch(Exception ex)
						{
							send(4, ex);
						}

						if (--heroesCount > 0)
							yield return new ContinueClick(_view);
					}

					// Closing is allowed only once the queue is empty, and the button text tells
					// whether another chest follows.
					_view.continueButtonState = boosters.Count > 0 ?
						"next_chest" :
						"exit";
					_view.closeButton = boosters.Count == 0;
					
					if(offerData!=null)//show hero level up offer
					{
						// Saved so the button's visibility can be restored once the offer flow
						// ends.
						var oldContinueButtonVisibleValue = _view.continueButtonVisible;

						_view.continueButtonVisible = false;//not to wait full offer animation (card animation + level up animation)

						var offerId = offerData.id;

						yield return new ContinueClickOrCondition(_view, () => _view.isCurrentTransitionComplete);

						//Model UI data was updated. Now we have to update UI objects on open or close this screen
						_heroCollectionModel.onHeroUpdated += refreshPlayerHero;

						var offerPresenter = createOffer(boosters, offerData);

						//wait for offer window to be closed
						yield return new WaitForCondition(() => !offerPresenter.isOpen);

						//Remove showed offer
						if(_playerState.state.offers != null && _playerState.state.offers.power_up != null)
							_playerState.state.offers.power_up.Remove(offerId);
						
						//if player press "Apply" button
						if (offerPresenter.hasPurchased)
						{
							// After a purchase, waits for the view's upgrade animations to start
							// and then to finish; a continue click ends either wait.
							yield return new ContinueClickOrCondition(_view, () => _view.upgradeAnimationsStarted);
							yield return new ContinueClickOrCondition(_view, () => _view.upgradeAnimationsFinished);
						}

						_heroCollectionModel.onHeroUpdated -= refreshPlayerHero;

						_view.continueButtonVisible = oldContinueButtonVisibleValue;
					}
					
					yield return new ContinueClick(_view);
				}
			}
		}

		/// <summary>
		/// Takes the first hero from the offer's level_up rewards and lowers the exp of the hero
		/// returned by copy() by what the queued boosters will still add. For example, a stored exp
		/// of 50 with 10 still queued shows 40. The offer view is opened before the presenter is
		/// returned for the caller to poll.
		/// </summary>
		OfferPresenter createOffer(Queue<BoosterWrapper> boosters, OfferData offerData)
		{
			var heroId = offerData.rewards.level_up.first().Key;
			_nextBoostersExp = boostersAddCount(boosters, heroId); //The amount of experience to be added for the upgrade to take place in the next event boosters
			var upgradedHero = _playerState.state.heroes.by_id[heroId].copy();
			upgradedHero.exp -= _nextBoostersExp;

			//this completing one of presenters isn't super clean, but we can workaround here
			var newPresenter = TheGame.ioc.instantiateWithDependencies<OfferPresenter>(offerData, upgradedHero);
			newPresenter.showView(OfferPresenter.Types.PowerUp);
			return newPresenter;
		}

	    /// <summary>
	    /// fullRaised is true when the hero ends at maximum level or its new exp is below the old
	    /// state's level-up threshold; for example, a threshold of 100 and a new exp of 80 gives
	    /// true.
	    /// </summary>
	    void refreshPlayerHero(PlayerHero before, PlayerHero after)
	    {
            var fullRaised = after.isMaximumLevel(_heroesLibrary) || after.exp < before.goHero.ExpToLevelUp;
            _view.refreshPlayerHero(before, after, fullRaised);
        }

		/// <summary>
		/// Checks only the first hero of the booster and returns the first power-up offer whose
		/// level_up reward for that hero is positive, or null.
		/// </summary>
		OfferData getOfferData(IList<BoosterHero> heroes)
		{
			if (heroes.Count == 0)//we can be offer only with heroes
				return null;

			var offers = _playerState.state.offers?.power_up;

			if (offers == null || offers.Count == 0)//If country doesn't have a offer system return null
				return null;
			
		    var hero = heroes[0];
		    var level_ups = offers.Values
		        .filter(offer => offer.rewards != null && offer.rewards.level_up.ContainsKey(hero.id) && offer.rewards.level_up[hero.id] > 0);
		    if (level_ups != null && level_ups.Count > 0)
		    {
                return level_ups.first();
            }

		    return null;
		}

		//Current - number (current value)
		BoosterHero updateCurrentHeroCount(Queue<BoosterWrapper> boosters, BoosterHero boosterHero)
		{
			// previousCount is the hero's exp as it was before this item and the still-queued
			// boosters apply.
			boosterHero.previousCount = currentHeroCount(boosters, boosterHero);
			return boosterHero;
		}

		/// <summary>
		/// Subtracts this item's added amount (unless alreadyGiven) plus every queued booster's
		/// amount for the same hero from the stored exp. For example, exp 50 with 5 from this item
		/// and 10 queued gives 35. The current booster is no longer in the queue, because it was
		/// dequeued.
		/// </summary>
		int currentHeroCount(Queue<BoosterWrapper> boosters, BoosterHero boosterHero, bool alreadyGiven = false)
		{
			var added = alreadyGiven ? 0 : boosterHero.added;
			var heroId = boosterHero.id;

			added += boostersAddCount(boosters, heroId);

			return _playerState.state.heroes.by_id[heroId].exp - added;
		}

		/// <summary>
		/// Sums added over every hero entry with this id in all boosters left in the queue; returns
		/// 0 when none match.
		/// </summary>
		int boostersAddCount(Queue<BoosterWrapper> boosters, string boosterHeroId)
		{
			var res = 0;

			boosters.executeForAll(booster =>
			{
				booster.heroes.executeForAll(hero =>
				{
					if (hero.id == boosterHeroId)
						res += hero.added;
				});
			});

			return res;
		}

		/// <summary>
		/// Resolves the localized booster name, or an empty name when there is no id. It hands the
		/// view a callback that sets a local flag and returns a closure that reads the flag, which
		/// the coroutine polls as chestOpened.
		/// </summary>
		Func<bool> boosterPresenter(BoosterParams boosterParams)
		{
			boosterParams.boosterName = string.IsNullOrEmpty(boosterParams.boosterId) ? string.Empty : _localization.localizedOrKey(Data.LocPath.Item.Name(ItemType.booster, boosterParams.boosterId));
			var opened = false;

			_view.presentBooster(boosterParams, () => opened = true);

			return () => opened;
		}

		/// <summary>
		/// Coroutine wait that ends on the next continue click or as soon as the condition holds.
		/// It subscribes when it is constructed, so create it only at the yield.
		/// </summary>
		class ContinueClickOrCondition : ICoroutineInstruction
		{
			readonly IBoosterScreenView _view;
			readonly Func<bool> _condition;

			bool _ready;

			public ContinueClickOrCondition(IBoosterScreenView view, Func<bool> condition)
			{
				_view = view;
				_condition = condition;
				_view.onContinue += complete;
			}

			void complete()
			{
				_view.onContinue -= complete;
				_ready = true;
			}

			public bool ready { get { return _ready || _condition(); } }
		}

		/// <summary>
		/// Coroutine wait that ends only on the next continue click and unsubscribes itself when
		/// that click arrives.
		/// </summary>
		class ContinueClick : ICoroutineInstruction
		{
			readonly IBoosterScreenView _view;

			public ContinueClick(IBoosterScreenView view)
			{
				_view = view;
				_view.onContinue += complete;
			}

			void complete()
			{
				_view.onContinue -= complete;
				ready = true;
			}

			public bool ready { get; private set; }
		}
	}
}
