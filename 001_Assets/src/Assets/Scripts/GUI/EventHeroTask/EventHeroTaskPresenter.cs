/*
 * Connects the event hero task model and the player state to two windows: the main task window and
 * the pair-preparation window. openEventHeroTask loads and shows the main window, and
 * changeStateEventTask reads the player's coupling record to choose an in-progress, completed,
 * no-reward or default view. In the prepare flow, the window's onPrepare asks the model to
 * evaluate a pair, the model's onPairPrepare feeds the result back, and a send calls sendPair. The
 * model's onSendUpdate then closes the prepare window and refreshes the main one. Most
 * subscriptions are removed before they are added so repeated opens do not stack handlers.
 * tryCloseWindows closes both windows once the event is gone and shows an event-over message.
 */
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game;
using Game.HeroCollection;
using Game.HeroTaskEvent;
using GameGUI.Notification;
using GameGUI.Screens;
using GameGUI.Windows;
using UnityEngine;

namespace GameGUI.Windows.Events
{
	public class EventHeroTaskPresenter
	{
		private const string LogTag = "EventPresenter";
		private readonly ILog _log;
		private readonly IGUIManager _guiManager;

		private readonly LazyInjection<IGUINotificationAggregator> _guiNotificationAggregator = new LazyInjection<IGUINotificationAggregator>();

		private EventHeroTaskWindow _eventHeroTask;
		private EventHeroTaskPrepareWindow _eventHeroTaskPrepare;

		private IHeroCollectionModel _collectionModel;
		private IEventHeroTaskModel _eventHeroTaskModel;
		private readonly IHeroesLibrary _heroesLibrary;
		private readonly IPlayerState _playerState;
		private readonly Server.IServerTime _serverTime;
		private IBattlePrepareModel _model;

		/// <summary>
		/// Set when the event-over message is shown, so it appears at most once per presenter.
		/// </summary>
		private bool _isShown;

		public EventHeroTaskPresenter(ILog log, IGUIManager guiManager, IHeroCollectionModel collectionModel,
			IEventHeroTaskModel eventHeroTaskModel, IPlayerState playerState, Server.IServerTime serverTime, ISmartFactory<IBattlePrepareModel> modelFactory, IHeroesLibrary heroesLibrary)
		{
			_log  = log;
			_guiManager = guiManager;
			_playerState = playerState;
			_serverTime = serverTime;
			_heroesLibrary = heroesLibrary;

			_collectionModel = collectionModel;
			_eventHeroTaskModel = eventHeroTaskModel;
			// Supplies the inventory hero model bound to the prepare window and the stamina-skip
			// event.
			_model = modelFactory.create() as IBattlePrepareModel;
		}

		public void openEventHeroTask()
		{
			if (_eventHeroTask == null)
			{
				_eventHeroTask = _guiManager.loadWindow<EventHeroTaskWindow>();
			}

			// Removing each handler before adding it keeps exactly one subscription even when the
			// window is opened repeatedly.
			_eventHeroTask.onPrepareClick -= showPrepareHeroTask;
			_eventHeroTask.onPrepareClick += showPrepareHeroTask;
			_eventHeroTask.onSkipProgress -= skipHeroTask;
			_eventHeroTask.onSkipProgress += skipHeroTask;
			_eventHeroTask.onClaimClick -= claimHeroTask;
			_eventHeroTask.onClaimClick += claimHeroTask;

			_eventHeroTaskModel.onEventUpdate -= changeStateEventTask;
			_eventHeroTaskModel.onEventUpdate += changeStateEventTask;
			_eventHeroTaskModel.onEventEnd -= tryCloseWindows;
			_eventHeroTaskModel.onEventEnd += tryCloseWindows;

			_eventHeroTask.onClosing += eventHeroTaskClose;
			_eventHeroTask.show();
			_eventHeroTask.setTimer(_eventHeroTaskModel.getTimeLeft());

			changeStateEventTask();
		}

		/// <summary>
		/// The main window must be active for anything to change. In progress means a pair was
		/// sent, the end time is still ahead and there is no reward yet. A reward with a pair shows
		/// the completed view. A reward record without a reward and with expired_at of zero shows
		/// completion without a reward. Anything else shows the default view.
		/// </summary>
		private void changeStateEventTask()
		{
			tryCloseWindows();
			var time = _serverTime.nowTimestamp;
			if (_eventHeroTask != null && _eventHeroTask.gameObject.activeSelf)
			{
				var scheduler_events = _playerState.state.scheduler_events;
				if (scheduler_events != null && scheduler_events.coupling != null)
				{
					_guiNotificationAggregator.instance.removeNotifications(NotificationType.EventHeroTask);
					var coupling = scheduler_events.coupling;
					if (coupling.sended != null && coupling.sended.pair != null && coupling.sended.pair.Count >= 1 && time < coupling.sended.ending_at && coupling.reward.reward == null)
					{
						_eventHeroTask.inProgressState(
							coupling.sended.pair[0], coupling.sended.pair[1],
							coupling.sended.ending_at, coupling.sended.duration, coupling.sended.skip_cost);
						return;
					}
					else if (coupling.reward != null && coupling.reward.reward != null && coupling.reward.pair != null && coupling.reward.pair.Count >= 1)
					{
						// The key of the first hero_exp entry is the hero id whose rarity the
						// completed view shows.
						var heroTask = coupling.reward.reward.hero_exp.FirstOrDefault();
						var hero = _heroesLibrary.heroById(heroTask.Key);
						_eventHeroTask.completeState(coupling.reward.pair[0], coupling.reward.pair[1], hero.rarity.ToString().ToLower());
						return;
					}
					else if (coupling.reward != null && coupling.reward.reward == null && coupling.expired_at == 0)
					{
						_eventHeroTask.completeStateWithoutReward();
						return;
					}
				}
				_eventHeroTask.defaultState();
			}
		}

		private void tryCloseWindows()
		{
			var scheduler_events = _playerState.state.scheduler_events;
			// Acts only once the player state no longer holds a coupling event.
			if (scheduler_events == null || scheduler_events.coupling == null)
			{
				bool activeWindow = false;
				if (_eventHeroTask != null)
				{
					if (_eventHeroTask.isActive)
					{
						activeWindow = true;
					}
					_eventHeroTask.close();
				}
				if (_eventHeroTaskPrepare != null)
				{
					if (_eventHeroTaskPrepare.isActive)
					{
						activeWindow = true;
					}
					_eventHeroTaskPrepare.close();
					activeWindow = true;
				}
				if (activeWindow && !_isShown)
				{
					_isShown = true;
					MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message");
				}
			}
		}

		private void showPrepareHeroTask()
		{
			var availableHeroes = getAvailableHeroList();
			availableHeroes.Sort(compareActivatableRarityFactionIdent);

			_eventHeroTaskPrepare = _guiManager.loadWindow<EventHeroTaskPrepareWindow>();

			// updateContent binds the inventory model before the window is shown, and a stamina
			// skip binds it again.
			_model.onHeroStaminaSkipped += updateContent;
			updateContent();

			_eventHeroTaskPrepare.onSend -= sendHeroPair;
			_eventHeroTaskPrepare.onSend += sendHeroPair;
			_eventHeroTaskPrepare.onSendWithSkip -= sendHeroPairWithSkip;
			_eventHeroTaskPrepare.onSendWithSkip += sendHeroPairWithSkip;
			_eventHeroTaskModel.onSendUpdate -= sendUpdate;
			_eventHeroTaskModel.onSendUpdate += sendUpdate;
			_eventHeroTaskModel.onEventUpdate -= tryCloseWindows;
			_eventHeroTaskModel.onEventUpdate += tryCloseWindows;
			_eventHeroTaskModel.onEventEnd -= tryCloseWindows;
			_eventHeroTaskModel.onEventEnd += tryCloseWindows;
			_eventHeroTaskPrepare.onPrepare -= prepairHeroPair;
			_eventHeroTaskPrepare.onPrepare += prepairHeroPair;

			_eventHeroTaskPrepare.show();
			_eventHeroTaskPrepare.setTimer(_eventHeroTaskModel.getTimeLeft());

			_eventHeroTaskPrepare.onClosing += prepareHeroTaskClose;

			// Checks right away in case the event ended while the window was loading.
			tryCloseWindows();
		}

		private void updateContent()
		{
			_eventHeroTaskPrepare.setModels(this._model.inventoryHeroesModel);
		}

		private void skipHeroTask()
		{
			_eventHeroTaskModel.skipHeroTask();
		}

		/// <summary>
		/// If a reward exists, a card booster opens with the pair and the rewarded hero. Its amount
		/// is the hero_exp value plus the rarity's card bonus. The main window closes in every
		/// case.
		/// </summary>
		private void claimHeroTask()
		{
			_eventHeroTaskModel.claimHeroTask();

			var scheduler_events = _playerState.state.scheduler_events;
			var coupling = scheduler_events.coupling;
			if (coupling != null)
			{
				if (coupling.reward.reward != null)
				{
					var heroTask = coupling.reward.reward.hero_exp.FirstOrDefault();

					if (coupling.reward != null && coupling.reward.pair != null && coupling.reward.pair[0].Length >= 1)
					{
						var heroNames = new List<string>() { coupling.reward.pair[0], coupling.reward.pair[1], heroTask.Key};

						var heroesLibrary = TheGame.ioc.getClass<IHeroesLibrary>();
						var hero = heroesLibrary.heroById(heroTask.Key);
						var bonus = BonusesHelper.getCardBonus(hero.rarity.ToString());
						BoosterScreenPresenterHelper.openCardBooster(heroNames, heroTask.Value + bonus);
					}
				}
			}
			_eventHeroTask.close();
		}

		private void eventHeroTaskClose(object a)
		{
			_eventHeroTaskModel.onEventUpdate -= changeStateEventTask;
			_eventHeroTaskModel.onEventEnd -= tryCloseWindows;
		}

		private void prepareHeroTaskClose(object a)
		{
			// Detaches the prepare window's handlers on close; the onPairPrepare link itself is
			// made in prepairHeroPair.
			_eventHeroTaskModel.onPairPrepare -= _eventHeroTaskPrepare.onPairPrepare;
			_eventHeroTaskModel.onEventUpdate -= tryCloseWindows;
			_eventHeroTaskModel.onEventEnd -= tryCloseWindows;
			_eventHeroTaskPrepare.onSend -= sendHeroPair;
			_model.onHeroStaminaSkipped -= updateContent;
		}

		private void prepairHeroPair(string name_1, string name_2)
		{
			tryCloseWindows();
			// The window's handler is linked again before each request so it receives the model's
			// result for this pair.
			_eventHeroTaskModel.onPairPrepare -= _eventHeroTaskPrepare.onPairPrepare;
			_eventHeroTaskModel.onPairPrepare += _eventHeroTaskPrepare.onPairPrepare;
			_eventHeroTaskModel.preparePair(name_1, name_2);
		}

		private void sendHeroPair(string name_1, string name_2)
		{
			// Unsubscribed at once so a second click cannot send again, until showPrepareHeroTask
			// subscribes it anew.
			_eventHeroTaskPrepare.onSend -= sendHeroPair;
			_eventHeroTaskModel.sendPair();
		}

		private void sendHeroPairWithSkip(string name_1, string name_2)
		{
			_eventHeroTaskPrepare.onSend -= sendHeroPairWithSkip;
			_eventHeroTaskModel.sendPair();
			_eventHeroTaskModel.skipHeroTask();
		}

		/// <summary>
		/// Once the model confirms the send, the main window is refreshed so it can switch to the
		/// in-progress view.
		/// </summary>
		private void sendUpdate()
		{
			_eventHeroTaskPrepare.close();
			changeStateEventTask();
		}

		/// <summary>
		/// Order is delegated to GOUtils: rarity, then faction, then hero id.
		/// </summary>
		private int compareActivatableRarityFactionIdent(PlayerHero first, PlayerHero second)
		{
			return GOUtils.compareRarityFactionIdent(
				first.goHero.Rarity, second.goHero.Rarity,
				first.goHero.Faction, second.goHero.Faction,
				first.id, second.id
			);
		}

		/// <summary>
		/// Keeps only heroes that are not locked, on duty, on rent, or inLove.
		/// </summary>
		private List<PlayerHero> getAvailableHeroList()
		{
			var result = new List<PlayerHero>();
			foreach (var hero in _collectionModel.heroes)
			{
				if (!hero.isLocked() && !hero.isOnDuty() && !hero.isOnRent() && !hero.inLove())
				{
					result.Add(hero);
				}
			}
			return result;
		}
	}
}
