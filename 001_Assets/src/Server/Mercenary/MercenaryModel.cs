/*
 * Drives the client side of the mercenary event, where players rent out heroes and hire other
 * players' heroes. Outgoing requests go through the server model's sendMessage, while incoming
 * results arrive through methods tagged as user-state or server-message handlers, which mostly
 * just raise the matching C# events for the UI to re-read data. Most getters read the shared
 * player state on demand, combining merc_event, mercenary and merc_reward with the template from
 * the mercenary library. A market filter stored by getMarketShortKeys must be set before
 * getMarketHeroesInfo or getMercListOnMarket return anything, and a level-up listener sets a
 * one-shot flag that isEventsAvailable consumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Common;
using Server;
using Data.GameObjects;
using Data.Server.Mercenary;
using Game.HeroCollection;
using Game.Requirements;
using MergeMission = Common.MergeObject;
using RentPrice = Helpers.RentPrice;
using MercHeroInfo = Data.GameObjects.MercHeroInfo;
using Math = System.Math;

namespace Game.Mercenary
{
	/// <summary>
	/// Registers MercenaryModel as the IMercenaryModel service.
	/// </summary>
	public class MercenaryModelReg : IServiceInitializer {
		public void registerServices(IIoC ioc) {
			ioc.register<IMercenaryModel, MercenaryModel>();
		}
	}

	/// <summary>
	/// Target object for merging the merc_prepare response: a fair price plus a two-item range of
	/// minimum and maximum rent.
	/// </summary>
	public class serverPriceRange {
		public int price;
		public List<int> price_range;

		public serverPriceRange() {
		}
	}

	/// <summary>
	/// Класс отвечает за работу с наёмниками
	/// </summary>
	public class MercenaryModel : ServerModel, IMercenaryModel, IRequirementExtractor
	{
		public const string LogTag = "MercenaryModel";

		private ILog _log;
		private IPlayerState _playerState;
		private IEventDispatcher _eventDispatcher;
		private readonly LazyInjection<IMercenaryLibrary> _mercLibrary = new LazyInjection<IMercenaryLibrary>();
		private readonly IHeroesLibrary _heroesLibrary;
		private readonly LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();
		private IMercenaryModel _mercenaryModelImplementation;
		/// <summary>
		/// Cache of price ranges keyed by hero id, filled by requestPriceRange; nothing in this
		/// class removes entries.
		/// </summary>
		private Dictionary<string, RentPrice> myHeroPrices = new Dictionary<string, RentPrice>();
		private Game.HeroCollection.IHeroCollectionModel _collectionModel;

		/// <summary>
		/// One-shot flag set by changeLvl and cleared by isEventsAvailable once read.
		/// </summary>
		public bool _isEventsActive;

		/// <summary>
		/// Filter from the last getMarketShortKeys call; while it is null getRequestsHero returns
		/// an empty list.
		/// </summary>
		private MarketFilter _marketLoadFilter;


		/// <summary>
		/// конструктор
		/// </summary>
		public MercenaryModel (ILog log, Server.IServer server, IPlayerState playerState, IHeroesLibrary heroesLibrary, IEventDispatcher eventDispatcher, Game.HeroCollection.IHeroCollectionModel collectionModel) : base(log, server, true)
		{
			_log = log;
			_playerState = playerState;
			_eventDispatcher = eventDispatcher;
			_heroesLibrary = heroesLibrary;
			_collectionModel = collectionModel;
			// Level-up events reach changeLvl, which can mark the event as newly available.
			_eventDispatcher.addEventListener("level_up", changeLvl);
		}

		public event System.Action onEventUpdate;
		public event System.Action onEventEnd;
		public event System.Action onMarketUpdate;
		public event System.Action onMercInfoUpdate;
		public event System.Action onRentSuccess;
		public event System.Action onHireSuccess;
		public event System.Action<MercError> onHireError;
		public event Action onDataUpdate;

		public event Action<string, Helpers.RentPrice> onMercPrepareRangeLoad;

		public int currentHiringCount { 
			get {
				if(_playerState.state.merc_event == null) {
					return 0;
				}
				// Number of heroes already hired in the current event; 0 without an event.
				return _playerState.state.merc_event == null ? 0 : _playerState.state.merc_event.hired;
			} 
		} 

		public int currentRentCount { 
			get {
				if(_playerState.state.merc_event == null) {
					return 0;
				}
				return _playerState.state.merc_event.rent_list.Count;
			} 
		} 

		public int maxRentCount { 
			get {
				if(_playerState.state.merc_event == null) {
					return 0;
				}
				return _playerState.state.merc_event.rent_limit;
			} 
		} 

		public int maxHiringCount { 
			get {
				if(_playerState.state.merc_event == null) {
					return 0;
				}
				return _playerState.state.merc_event.hire_limit;
			} 
		} 

		/// <summary>
		/// Lowest hero weight accepted for renting out, taken as the first hero_reqs entry of the
		/// "market_1" library market; it may be null.
		/// </summary>
		public int? minMercWeight {
			get {
				var markets = _mercLibrary.instance.mercTemplate.markets;
				var market = markets["market_1"];
				return market.hero_reqs[0];
			}
		}

		#region IMercenaryModel implementation

		/// <summary>
		/// Является ли событие наёмников активным
		/// </summary>
		public bool isEventActive() {
			if (_playerState.state.merc_event == null) {
				return false;
			}
			// Any status other than sleep counts as active.
			return _playerState.state.merc_event.status != SchedulerStatus.sleep;
		}

		public bool isEventsAvailable() {
			// True if the level requirement is met or a level-up just flagged it; the flag is
			// reset here so a level-up unlocks only one such check.
			bool available = _isEventsActive || _playerState.state.level >= _mercLibrary.instance.mercTemplate.req_level;
			_isEventsActive = false;
			return available;
		}

		public bool isClaimAvalible() {
			var merc_reward = _playerState.state.merc_reward;
			// A reward is claimable only when merc_reward exists and carries a non-zero event id.
			return merc_reward != null && merc_reward.event_id != 0;
		}


		public long duration {
			get {
				// Event length in the same units as started_at and expired_at; callers need
				// merc_event to be set.
				return _playerState.state.merc_event.expired_at - _playerState.state.merc_event.started_at;
			}
		}

		/// <summary>
		/// Указать, что хотите арендовать наёмника
		/// </summary>
		public void rentHero(string heroId, int price) {
			// The reply callback is empty; success is signalled when the merc_event.rent_list
			// handler raises onRentSuccess.
			_server.sendMessage(new SMMercenaryRent(heroId, price), answer => {
			});
		}

		/// <summary>
		/// Указать, что хотите нанять наёмника
		/// </summary>
		public void hireHero(int battle_count, string heroId, float price, string holder, string marketId) {
			// The total sent is the price cast to int before multiplying, e.g. price 2.7 and 3
			// battles give 6.
			_server.sendMessage(new SMMercenaryHire(battle_count, heroId, holder, (int)price * battle_count, marketId), answer => {
			});
		}

		/// <summary>
		/// запрос рынка с выбранным фильтром и загрузить все данные по шорткеям
		/// </summary>
		/// <param name="filter">Filter.</param>
		public void getMarketShortKeys(MarketFilter filter) {	
			// The filter is kept for later reads of the market's list_to_rent; only the market id
			// goes to the server.
			_marketLoadFilter = filter;
			_server.sendMessage(new SMMercenaryListToRent(filter.marketId));
		}

		/// <summary>
		/// Изменяет цену аренды
		/// </summary>
		public void changePrice(string hero_id, int price) {	
			_server.sendMessage(new SMMercenaryChangePrice(hero_id, price));
		}

		/// <summary>
		/// Request price range for hero
		/// </summary>
		public void requestPriceRange(string hero_id) {	
			// Cached ranges are raised at once and no request is sent.
			if (myHeroPrices.ContainsKey(hero_id)) {
				if (onMercPrepareRangeLoad != null)
					onMercPrepareRangeLoad(hero_id, myHeroPrices[hero_id]);
				return;
			}

			_server.sendMessage(new SMMercenaryPrepare(hero_id), answer => {
				var serverRange = new serverPriceRange();
				// Reads the merc_prepare event's user data at service_mercenary.result.res and
				// merges it into serverPriceRange.
				var dict = Common.ObjectUtils.firstByPath<object>(Server.ServerMessageUtility.getUserFromEvents(answer.eventList, "merc_prepare"), "service_mercenary.result.res", true) as Dictionary<string, object>;
				MergeMission.mergeObject(serverRange, dict, MergeMission.MergeCommand.Merge, null);

				// price_range[0] is the minimum and price_range[1] the maximum, e.g. [80, 120]
				// with price 100 gives rentMin 80, rentMax 120, fairPrice 100.
				RentPrice newRange = new RentPrice () {
					fairPrice = serverRange.price,
					rentMin = serverRange.price_range[0],
					rentMax = serverRange.price_range[1]
				};

				if (onMercPrepareRangeLoad != null)
					onMercPrepareRangeLoad(hero_id, newRange);

				// Listeners are notified before the range is cached; later calls for this hero are
				// served from the cache.
				myHeroPrices[hero_id] = newRange;
			});
		}

		public void claimReward() {
			_server.sendMessage (new SMMercenaryClaimReward ());
		}

		/// <summary>
		/// Серверное событие об обновлении данных события наемников
		/// </summary>
		[UserStateHandler("merc_event")]
		public void mercEventUpdate (Dictionary<string, object> serverEvent) {
			if(onEventUpdate != null)
				onEventUpdate();
		}

		/// <summary>
		/// Событие изменения списка аренд (merc_event.rent_list)
		/// </summary>
		[UserStateHandler("merc_event.rent_list")]
		public void mercRentEvent(Dictionary<string, object> serverEvent) {
			if (onRentSuccess!= null)
				onRentSuccess();
		}

		/// <summary>
		/// Событие ответа сервера об удачном / неудачном найме наёмника
		/// </summary>
		[ServerMessageHandler("merc_hire")]
		public void mercHireEvent(Dictionary<string, object> serverEvent) {			
			var eventResult = ObjectUtils.firstByPath<Dictionary<string, object>>(ServerMessageUtility.getUserFromEvent(serverEvent), "service_mercenary.result", true);

			// A "success" status raises onHireSuccess.
			if (eventResult.ContainsKey("status") && eventResult["status"] as string == "success") {
				if (onHireSuccess != null) 
					onHireSuccess ();
			}

			if (eventResult.ContainsKey ("status") && eventResult ["status"] as string == "error") {
				// An error with message wrong_price maps to wrongPrice; any other error message
				// maps to noneBattles.
				if (eventResult ["message"] as string == "wrong_price") {
					if (onHireError != null)
						onHireError (MercError.wrongPrice);
				} else {
					if (onHireError != null)
						onHireError (MercError.noneBattles);
				}
			}
		}

		/// <summary>
		/// Серверное событие об обновлении данных события наемников
		/// </summary>
		[ServerMessageHandler("mercenary_event_data")]
		public void mercEventDataUpdate(Dictionary<string, object> serverEvent) {			
			if (onEventUpdate != null)
				onEventUpdate();
			// The event is treated as ended once merc_event has gone from the player state.
			if (_playerState.state.merc_event == null && onEventEnd != null)
				onEventEnd();
		}

		/// <summary>
		/// Серверное событие о том, что рынка стал доступен
		/// </summary>
		[UserStateHandler("mercenary.markets")]
		public void clanMarketUpdate(Dictionary<string, object> serverEvent) {
			if (onMarketUpdate != null)
				onMarketUpdate();
		}

		/// <summary>
		/// Вернет список героев, доступных для аренды
		/// </summary>
		/// <returns>Список героев с текущими данными</returns>
		public List<PlayerHero> getAvailablePrepareMercsHero()
		{
			List<PlayerHero> heroList = new List<PlayerHero> ();
			foreach (PlayerHero hero in _collectionModel.heroes) {
				// A hero can be rented out only if it is not locked, on duty, already on rent or
				// in love, and its weight is at least minMercWeight; a null minimum admits no
				// hero.
				if (!hero.isLocked () && !hero.isOnDuty () && !hero.isOnRent() && !hero.inLove()) {
					if (minMercWeight != null && hero.goHero.Weight >= minMercWeight)
						heroList.Add (hero);
				}
			}

			return heroList;
		}

		public void getMarketHeroesInfo() 
		{
			var hireRequests = getRequestsHero();
			// Asks the server for details only when the filter matched something; otherwise
			// listeners are told at once that the info is up to date.
			if (hireRequests.Any ()) {
				_server.sendMessage (new SMMercenaryGetRentInfo (hireRequests));
			} else if (onMercInfoUpdate != null) {
				onMercInfoUpdate ();
			}
		}

		private List<KeyValuePair<long, string>> getRequestsHero() 
		{
			var heroRequests = new List<KeyValuePair<long, string>> ();
			// Builds (holder id, hero id) pairs from the filtered market's list_to_rent keys;
			// needs a filter and mercenary markets in the player state.
			if (_marketLoadFilter != null && _playerState.state.mercenary != null && _playerState.state.mercenary.markets != null) {
				MarketInfo marketInfo = _playerState.state.mercenary.markets [_marketLoadFilter.marketId];
				foreach (var hire in marketInfo.list_to_rent) {
					// Keys that do not split into five fields are skipped.
					MarketShortKey shortKey = parseShortKey (hire.Key);

					if (shortKey != null) {
						GOHeroTemplate hireHero = _heroesLibrary.heroById (shortKey.heroId);
						GOHeroTemplate hireFaction = _heroesLibrary.factionById (hireHero.faction.ToString ());
						GOHeroRarity hireRarity = hireHero.rarity;

						// A maxPrice of 0 means no price limit; level and weight are lower bounds.
						if (shortKey.price <= _marketLoadFilter.maxPrice || _marketLoadFilter.maxPrice == 0) {
							if (shortKey.level >= _marketLoadFilter.minLevel && shortKey.weight >= _marketLoadFilter.minWeight) {
								// Empty faction or rarity lists accept every faction or rarity;
								// otherwise the hero's faction and rarity names must be listed.
								if (!_marketLoadFilter.factions.Any () || _marketLoadFilter.factions.Contains (hireFaction.faction.ToString ())) {
									if (!_marketLoadFilter.rarity.Any () || _marketLoadFilter.rarity.Contains (hireRarity.ToString ())) {
										heroRequests.Add (new KeyValuePair<long, string> (shortKey.holderId, shortKey.heroId));
									}
								}
							}
						}
					}
				}
			}

			return heroRequests;
		}

		/// <summary>
		/// Вернет список информации приходящей с сервера о героях на рынке
		/// </summary>
		/// <returns>Список информации о наёмниках на рынке</returns>
		public List<MarketHeroGO> getMercListOnMarket() 
		{
			List<MarketHeroGO> heroList = new List<MarketHeroGO> ();
			var heroRequests = getRequestsHero ();

			var merc_info = _playerState.state.mercenary != null ? _playerState.state.mercenary.merc_info : null;

			foreach (var hireRequest in heroRequests) {
				// merc_info is keyed by holder id as a string; the player's own heroes are left
				// out.
				if (merc_info.ContainsKey (hireRequest.Key.ToString ()) && hireRequest.Key != _playerState.playerId) {
					
					var heroesInfo = merc_info[hireRequest.Key.ToString ()].Values;
					foreach (var heroInfo in heroesInfo) {
						// Only the hero named in the matching request is taken from that holder's
						// entries.
						if (heroInfo != null && heroInfo.hero != null && hireRequest.Value != null && hireRequest.Value == heroInfo.hero.id) {
							MarketHeroGO gOHero = new MarketHeroGO () {
								name = hireRequest.Key.ToString (),
								hero = heroInfo.hero.copyMerc (heroInfo.hero.id, heroInfo.hero.id, heroInfo.battles_left),
								price = heroInfo.rent_price,
								battles_left = heroInfo.battles_left
							}; 

							heroList.Add (gOHero);
						}
					}
				}
			}
			return heroList;
		}

		/// <summary>
		/// Вернет список информации приходящей с сервера о героях на окончании
		/// </summary>
		/// <returns>Список итогов по героям, отданным в аренду</returns>
		public List<MercEndHeroGO> getMercEndHeroes() 
		{
			List<MercEndHeroGO> heroList = new List<MercEndHeroGO> ();

			MercenaryReward merc_reward = _playerState.state.merc_reward;
			var reward_detail = merc_reward.reward_detail;

			if (reward_detail != null) 
			{
				foreach (var event_detail in reward_detail) {
					foreach (KeyValuePair<string, Dictionary<string, MercHeroPerson>> heroId in event_detail) {
						// Summarises each hero the player rented out, found in the player's
						// collection by id; reward_detail holds, per event, hero id to buyer id to
						// that buyer's result.
						var hero = _collectionModel.heroes.Find(x => x.id == heroId.Key);
						var gOHero = new MercEndHeroGO () {
							hero = hero.goHero,
							allFights = hero.goHero.MaxStamina / _heroesLibrary.battleStaminaCost
						};

						if (heroId.Value != null) 
						{
							gOHero.persons = new List<MercEndPersonGO> ();
							var leftFights = 0;
							var gold = 0;
							foreach (KeyValuePair<string, MercHeroPerson> buyerId in heroId.Value) {
								// Each buyer's reward is rounded up, e.g. 2.1 becomes 3; the hero
								// totals sum these rounded values and the fight counts.
								var person = new MercEndPersonGO () {
									id = buyerId.Key,
									fights = buyerId.Value.count,
									gold =(int) Math.Ceiling (buyerId.Value.hire_reward)
								};

								leftFights += buyerId.Value.count;
								gold += (int)Math.Ceiling(buyerId.Value.hire_reward);

								gOHero.persons.Add (person);
								gOHero.leftFights = leftFights;
								gOHero.gold =  gold;
							}
						}

						heroList.Add (gOHero);
					}
				}
			}

			return heroList;
		}

		/// <summary>
		/// Парсинг шорт-кея героя на рынке
		/// </summary>
		/// <returns>The short key.</returns>
		private MarketShortKey parseShortKey(string shortKey) 
		{
			// Short keys read "holder:hero:weight:price:level", e.g. "42:hero_a:150:12.5:30" gives
			// holder 42, hero hero_a, weight 150, price 12.5, level 30.
			var fields = shortKey.Split (':');
			if (fields.Length != 5) {
				return null;
			}
			// Price is parsed with the invariant culture so "12.5" reads the same in every locale;
			// non-numeric fields make Parse throw.
			var parsedShortKey = new MarketShortKey (){
				holderId = Int64.Parse(fields[0]),
				heroId = fields[1],
				weight = Int32.Parse(fields[2]),
				price = Single.Parse(fields[3], System.Globalization.CultureInfo.InvariantCulture),
				level = Int32.Parse(fields[4]),
			};
			return parsedShortKey;
		}

		[UserStateHandler("service_mercenary.result")]
		public void updateMercResult (Dictionary<string, object> serverEvent) {
			if (serverEvent.ContainsKey ("status")) {
				// Only a status whose text equals the success enum name raises onDataUpdate.
				if (serverEvent ["status"].ToString () == MercResultStatus.success.ToString ()) {
					if (onDataUpdate != null)
						onDataUpdate ();
				}
			}
		}

		[UserStateHandler("mercenary.merc_info")]
		public void updateMercInfo (Dictionary<string, object> serverEvent) {
			if (onMercInfoUpdate != null)
				onMercInfoUpdate ();
		}

		/// <summary>
		/// Время до конца
		/// </summary>
		public long getTimeLeft()
		{
			if (_playerState.state.merc_event == null) {
				return 0;
			}

			// Not clamped, so the value goes negative once the event has expired.
			return _playerState.state.merc_event.expired_at - _serverTime.instance.nowTimestamp;
		}

		/// <summary>
		/// Возвращает информацию о доступных рынках и статусе стейта
		/// </summary>
		public List<MarketItemGO> getAvailableMarkets()
		{
			// Without an event no markets are listed at all.
			if (_playerState.state.merc_event == null) {
				return new List<MarketItemGO>();
			}
			Dictionary<string, MarketLibInfo> libraryMarkets = _mercLibrary.instance.mercTemplate.markets;
			Dictionary<string, object> serverMarkets =_playerState.state.merc_event.markets;

			var markets = new List<MarketItemGO>();
			var availableHeros = getAvailablePrepareMercsHero ();

			// The sell tile is open while rent slots remain, e.g. limit 3 with 2 rented; with 3
			// rented it becomes limit_reached.
			var sendAvailable = new MarketItemGO(){
				type = MarketType.sell,
				status = maxRentCount > currentRentCount ? MarketStatus.open : MarketStatus.limit_reached,
				rentLimit = maxRentCount,
				minMarketWeight = minMercWeight ?? 0
			};

			// No eligible hero overrides either status with mercenaries_send_nobody.
			if (availableHeros.Count == 0) {
				sendAvailable.status = MarketStatus.mercenaries_send_nobody;
			}

			//информация о нанятых наёмниках
			var hiredMercenaries = new MarketItemGO(){
				type = MarketType.heroes,
				status = currentRentCount > 0 ? MarketStatus.show : MarketStatus.no_mercenaries,
			};

			// The clan tile is open with the clan id when the player is in a clan, else locked
			// with an empty id.
			var clanMarket = new MarketItemGO(){
				id = ClanGOHelper.isPlayerInClan ? _playerState.state.clan.id : string.Empty,
				type = MarketType.clan,
				status = ClanGOHelper.isPlayerInClan ? MarketStatus.open : MarketStatus.locked,
			};

			// Order of the list: usable sell, hired and clan tiles first, then every library
			// market, then the locked clan tile and the unavailable sell and hired tiles last.
			if (sendAvailable.status == MarketStatus.open)
				markets.Add (sendAvailable);

			if (hiredMercenaries.status == MarketStatus.show)
				markets.Add (hiredMercenaries);

			if (clanMarket.status == MarketStatus.open)
				markets.Add (clanMarket);

			// A library market is open when the event's server markets contain its key; its weight
			// range is the first and last hero_reqs entries, with null read as 0.
			foreach (var market in libraryMarkets) {
				var minValue = market.Value.hero_reqs.FirstOrDefault();
				var maxValue = market.Value.hero_reqs.LastOrDefault();
				var marketItem = new MarketItemGO () {
					id = market.Key,
					type = MarketType.market,
					status = serverMarkets.ContainsKey(market.Key) ? MarketStatus.open : MarketStatus.withoutHero,
					minHeroCollection = market.Value.collection_min,
					myHeroCollection = _collectionModel.collectionWeight,
					fromHeroCollection = (minValue == null) ? 0 : (int) minValue,
					toHeroCollection = (maxValue == null) ? 0 : (int) maxValue
				};

				markets.Add (marketItem);
			}

			if (clanMarket.status == MarketStatus.locked)
				markets.Add (clanMarket);

			if (sendAvailable.status == MarketStatus.limit_reached || sendAvailable.status == MarketStatus.mercenaries_send_nobody)
				markets.Add (sendAvailable);

			if (hiredMercenaries.status == MarketStatus.no_mercenaries)
				markets.Add (hiredMercenaries);

			return markets;
		}

		/// <summary>
		/// Все герои, нанятые игроком
		/// </summary>
		public List<HireHeroGO> getHireHeroes() {
			List<HireHeroGO> hireHeroes = new List<HireHeroGO>();
			var serverHire = _playerState.state.mercs;

			if (serverHire != null) {
				foreach (var hire in serverHire) {
					// Hire keys read "event:holder:hero" and are split into those three ids.
					string[] request = hire.Key.Split(':');
					HireHeroGO gOHireHero = new HireHeroGO() {
						id = hire.Key,
						eventId = request[0],
						holderId = request[1],
						heroId = request[2],
						hero = hire.Value
					};
					hireHeroes.Add(gOHireHero);
				}
			}
				
			return hireHeroes;
		}

		private void changeLvl(object obj)
		{
			// The level_up payload is expected to be the new level as an int.
			int level = (int)obj;
			bool available = level >= _mercLibrary.instance.mercTemplate.req_level;
			// Only a level that meets req_level while a non-sleeping event exists sets the
			// one-shot flag and raises onEventUpdate.
			if (available && _playerState.state.merc_event != null && _playerState.state.merc_event.status != SchedulerStatus.sleep) {
				_isEventsActive = true;
				if (onEventUpdate != null)
					onEventUpdate();
			}
		}
		#endregion

		#region IRequirementExtractor implementation

		public List<Requirement> getRequirements()
		{
			// The only requirement reported is the template's required player level.
			Requirement requirement = new Requirement {
				entity = Requirement.Entity.level,
				value = _mercLibrary.instance.mercTemplate.req_level
			};
			return new List<Requirement>(){requirement};
		}

		#endregion
	}
}
