/*
 * Client model for a timed "coupling" event kept in the player's scheduler_events state. It
 * derives availability, activity and time left from that state, sends prepare, send, skip and
 * claim messages, and raises C# events when server state changes reach its UserStateHandler
 * methods. Order matters: preparePair records two hero ids, then the pairs handler finds the pair
 * key that contains both ids and stores it as _currentPair, which sendPair later sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Data.Server;
using Game.Requirements;
using Server;

namespace Game.HeroTaskEvent
{
	public class EventHeroTaskModelReg : Core.IServiceInitializer
	{
		public void registerServices(Core.IIoC ioc)
		{
			ioc.register<IEventHeroTaskModel, EventHeroTaskModel>();
		}
	}

	public class EventHeroTaskModel : ServerModel, IEventHeroTaskModel
	{
		public const string LogTag = "HeroTaskEventModel";

		private ILog _log;
		private IPlayerState _playerState;
		private Core.IEventDispatcher _eventDispatcher;
		private string _currentPair;

		readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();

		private string _prepareHero_1 = "";
		private string _prepareHero_2 = "";

		/// <summary>
		/// Total event length as expired_at minus started_at, or 0 when there is no coupling event.
		/// </summary>
		public long duration
		{
			get
			{
				if (_playerState.state.scheduler_events == null || _playerState.state.scheduler_events.coupling == null)
					return 0;
				return _playerState.state.scheduler_events.coupling.expired_at - _playerState.state.scheduler_events.coupling.started_at;
			}
		}

		/// <summary>
		/// Becomes negative once server time passes expired_at.
		/// </summary>
		public long getTimeLeft()
		{
			if (_playerState.state.scheduler_events == null || _playerState.state.scheduler_events.coupling == null)
				return 0;
			return _playerState.state.scheduler_events.coupling.expired_at - _serverTime.instance.nowTimestamp;
		}

		/// <summary>
		/// Checks only the first requirement, against the player's level.
		/// </summary>
		public bool isEventAvailable()
		{
			var reqs = getRequirements();
			if (reqs == null)
				return false;

			return RequirementsHelper.checkRequirement(reqs[0], _playerState.state.level);
		}

		public bool isEventActive()
		{
			return _playerState.state.scheduler_events != null &&
			       _playerState.state.scheduler_events.coupling != null &&
			       (_playerState.state.scheduler_events.coupling.status == SchedulerStatus.run ||
			        _playerState.state.scheduler_events.coupling.status == SchedulerStatus.active ||
			        _playerState.state.scheduler_events.coupling.status == SchedulerStatus.complete);
		}

		/// <summary>
		/// True whenever a coupling entry exists, whatever its status.
		/// </summary>
		public bool isClaimAvalible()
		{
			return _playerState.state.scheduler_events != null && _playerState.state.scheduler_events.coupling != null;
		}

		/// <summary>
		/// The reply callback is empty; the pair result comes back through the pairs state handler.
		/// </summary>
		public void preparePair(string hero_1, string hero_2)
		{
			_prepareHero_1 = hero_1;
			_prepareHero_2 = hero_2;

			_server.sendMessage(new SMMCouplingPrepare(new List<string>
			{
				hero_1,
				hero_2
			}), answer =>
			{
			});
		}

		public void sendPair()
		{
			_server.sendMessage(new SMMCouplingSend(_currentPair));
		}

		public void skipHeroTask()
		{
			_server.sendMessage(new SMMCouplingSkip());
		}

		public void claimHeroTask()
		{
			_server.sendMessage(new SMMCouplingClaim());
		}

		[UserStateHandler("scheduler_events")]
		public void eventUpdateTest(Dictionary<string, object> serverEvent)
		{
			// Raises onEventUpdate once for each changed key containing "coupling", and onEventEnd
			// as well when the coupling entry has been removed.
			foreach (var item in serverEvent)
				if (item.Key.Contains("coupling"))
				{
					if (onEventUpdate != null)
						onEventUpdate.Invoke();

					if (_playerState.state.scheduler_events.coupling == null && onEventEnd != null)
					{
						onEventEnd.Invoke();
					}
				}
		}

		[UserStateHandler("scheduler_events.coupling.sended")]
		public void sendedUpdate(Dictionary<string, object> serverEvent)
		{
			if (onSendUpdate != null)
				onSendUpdate.Invoke();
		}

		[UserStateHandler("scheduler_events.coupling.pairs")]
		public void mercRentEvent(Dictionary<string, object> serverEvent)
		{
			var pairs = _playerState.state.scheduler_events.coupling.pairs;
			if (pairs != null && pairs.Count > 0)
			{
				// Matches by substring, taking the first key that contains both prepared ids;
				// before preparePair both ids are empty strings, which every key contains.
				_currentPair = pairs.Keys.FirstOrDefault(x => x.Contains(_prepareHero_1) && x.Contains(_prepareHero_2));

				if (_currentPair != null)
				{
					var result = new List<GameGUI.Windows.Events.EventCardProbabilityData>();

					foreach (var item in pairs[_currentPair].reward)
					{
						// Each reward entry is read as hero name, probability and count; a failed
						// TryParse leaves that field 0.
						var card = new GameGUI.Windows.Events.EventCardProbabilityData
						{
							heroName = item[0],
						};

						if (!string.IsNullOrEmpty(card.heroName))
						{
							var heroesLibrary = TheGame.ioc.getClass<IHeroesLibrary>();
							var heroInfo = heroesLibrary.heroById(card.heroName);

							card.small_portrait = heroInfo.small_portrait;
							card.rarity = heroInfo.rarity;
						}

						float.TryParse(item[1], out card.prob);
						int.TryParse(item[2], out card.num);

						result.Add(card);
					}

					if (onPairPrepare != null)
						onPairPrepare.Invoke(result, pairs[_currentPair].coupling_time, pairs[_currentPair].skip_cost);
				}
			}
		}

		/// <summary>
		/// Listener for the dispatcher's "level_up" event, since a level change can alter whether
		/// the event is available.
		/// </summary>
		private void changeLvl(object obj)
		{
			if (onEventUpdate != null)
				onEventUpdate.Invoke();
		}

		public event Action<List<GameGUI.Windows.Events.EventCardProbabilityData>, int, float> onPairPrepare;

		public event Action onEventUpdate;
		public event Action onSendUpdate;
		public event Action onEventEnd;
		public event Action onEventClaim;

		public List<Requirement> getRequirements()
		{
			if (_playerState.state.scheduler_events == null || _playerState.state.scheduler_events.coupling == null)
				return null;
			var reqs = _playerState.state.scheduler_events.coupling.reqs;

			return reqs;
		}

		public EventHeroTaskModel(ILog log, IServer server, IPlayerState playerState, IHeroesLibrary heroesLibrary, Core.IEventDispatcher eventDispatcher, HeroCollection.IHeroCollectionModel collectionModel)
			: base(log, server, persistent: true)
		{
			_log = log;
			_playerState = playerState;
			_eventDispatcher = eventDispatcher;
			_eventDispatcher.addEventListener("level_up", changeLvl);
		}
	}
}
