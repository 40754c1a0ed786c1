/*
 * Tests the clan shop, hero-card requests, the clan league and the clan war, each class on its own
 * ClanStart or ClanWarStart world. Actions go in through models, presenters or window buttons, and
 * each result is awaited by letting the server run with runUntil. ClanWarStart builds its world
 * from a JSON part that puts clans 101 and 103 in a running war, then fires "clan_war_get_state"
 * so that the war model knows of that war before any fact runs. The shop and league facts first
 * open the clan window and wait for myLeague to read "bronze", because the number of open shop
 * places and the league's division both follow from it.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects.Clan;
using Data.Server.Battle;
using Game.Battle;
using Game.Tests.Utilities;
using Game.Clan.ClanWar;
using Game.Store;
using GameGUI;
using GameGUI.Windows.Clan;
using GameGUI.Windows.League;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Clan
{
	/// <summary>The clan shop: the products of the player's clan for clan points, as many places as the clan's league opens</summary>
	public class ClanShopTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanShopTests(ClanStart start)
		{
			_start = start;
		}

		// the shop's items read and bought through its model, the way ShopPresenter does it
		[Fact]
		public void the_clan_shop_sells_the_places_of_the_clans_league_for_clan_points()
		{
			// Opening the clan window is what loads the league here; the wait makes sure the
			// shop's places are counted for bronze.
			IoCHelper.instantiate<ClanPresenter>().showClan();
			Assert.True(_start.server.runUntil(() => _start.server.ioc.getClass<ILeagueModel>().myLeague == "bronze", 10));
			StoreScreenModel model = IoCHelper.instantiate<StoreScreenModel>();
			System.Collections.Generic.IList<ProductWrapper> items = null;
			// getStoreItems answers through a callback, and items is read right after with no
			// wait, so this fact expects the callback to run before the call returns.
			model.getStoreItems(ProductCategory.clan, x => items = x);
			// bronze opens 3 places of the shop (clans.json league.leagues.bronze.store_slots)
			Assert.Equal(new string[] { null, null, null, "league_store_slots" }, items.Select(x => x.lockReason));

			// The first product grants 5 navigator cards for 100 clan points: with 1000 points and
			// 10 exp, 900 points and 15 exp are expected.
			int points = _start.player.state.wealth.clan_points, cards = _start.player.state.heroes.by_id["navigator"].exp;
			model.purchase(items[0], null, null);
			Assert.True(_start.server.runUntil(() => _start.player.state.heroes.by_id["navigator"].exp == cards + 5, 10));
			Assert.Equal(points - 100, _start.player.state.wealth.clan_points);
		}

		[Fact]
		public void the_clan_shop_window_shows_each_product_with_its_clan_item_and_its_buy_button_buys_it()
		{
			IoCHelper.instantiate<ClanPresenter>().showClan();
			Assert.True(_start.server.runUntil(() => _start.server.ioc.getClass<ILeagueModel>().myLeague == "bronze", 10));
			// The clan window is closed so that the shop window becomes current and
			// window<ShopWindow> can find it.
			_start.gui.currentWindow.close(true, false);

			// as the bottom panel's "clan_shop" button does it
			IoCHelper.instantiate<ClanShopPresenter>();
			ShopWindow shop = _start.window<ShopWindow>();
			// Searching inactive children too and keeping only items with Data leaves the item
			// views that are bound to products, four of them.
			ClanShopItem[] items = shop.GetComponentsInChildren<ClanShopItem>(true).Where(x => x.Data != null).ToArray();
			Assert.Equal(4, items.Length);
			Assert.Equal("5", field<TMPro.TextMeshProUGUI>(items[0], "_heroExpText").text);

			int points = _start.player.state.wealth.clan_points, cards = _start.player.state.heroes.by_id["navigator"].exp;
			// Pressing the item's buy button runs the same purchase as the model call in the fact
			// above, so the same 5 cards and 100 points are expected.
			items[0].buyButton.button.onClick.Invoke();
			Assert.True(_start.server.runUntil(() => _start.player.state.heroes.by_id["navigator"].exp == cards + 5, 10));
			Assert.Equal(points - 100, _start.player.state.wealth.clan_points);
			shop.close(true, false);
		}
	}

	/// <summary>Hero-card requests in the clan: the player asks for cards of a hero and gives cards to a clanmate's request</summary>
	public class ClanHeroRequestTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanHeroRequestTests(ClanStart start)
		{
			_start = start;
		}

		/// <summary>
		/// The model is looked up in the server's container on every use rather than kept in a
		/// field.
		/// </summary>
		private IRequestHeroModel model { get { return _start.server.ioc.getClass<IRequestHeroModel>(); } }

		[Fact]
		public void a_hero_chosen_in_the_request_window_becomes_the_players_open_request_and_starts_the_cooldown()
		{
			// (RequestHeroWindow's hero cards stop headless: HeroPortrait.resizeCard needs the HeroPortraitSettings asset, a blank
			// placeholder under the engine stand-in; the window's apply button calls the model's initRequest with the card's hero)
			Assert.Contains(model.getHeroToRequests(), x => x.id == "navigator");
			model.initRequest("navigator");
			// The new request is found by its user id, since the request's own id is given by the
			// server.
			Assert.True(_start.server.runUntil(() => model.getClanHeroRequests().Any(x => x.requestInfo.userId == _start.player.id), 10));
			GOClanRequestInfo mine = model.getClanHeroRequests().Single(x => x.requestInfo.userId == _start.player.id).requestInfo;
			Assert.Equal("navigator", mine.data.hero);
			Assert.Equal(RequestStatus.open, mine.status);
			// The "clan_hero_exp" cooldown entry appears in the clan's cooldowns as soon as the
			// request is made.
			Assert.True(_start.player.state.clan.cooldowns.ContainsKey("clan_hero_exp"));
		}

		[Fact]
		public void a_card_given_to_a_clanmates_request_leaves_the_player_and_the_last_card_completes_the_request()
		{
			int cards = _start.player.state.heroes.by_id["gunner"].exp;
			// r2 is a clanmate's request for gunner cards in the default world; one donated card
			// should complete it, turning its status to apply.
			model.donateHero("r2", null);
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.requests["r2"].status == RequestStatus.apply, 10));
			RequestData request = _start.player.state.clan.requests["r2"].data;
			// After the donation the request shows a count of 6 and records 1 card from the
			// player, who has one gunner card fewer.
			Assert.Equal(6, request.count);
			Assert.Equal(1, request.info[_start.player.id]);
			Assert.Equal(cards - 1, _start.player.state.heroes.by_id["gunner"].exp);
			// The hero storage limit counts the single donation made in this fact.
			Assert.Equal(1, _start.player.state.clan.requests_hero_storage.limit.all.value);
		}
	}

	/// <summary>The clan league: the standings of the player's division, and a war started from them</summary>
	public class ClanLeagueTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanLeagueTests(ClanStart start)
		{
			_start = start;
		}

		private ILeagueModel league { get { return _start.server.ioc.getClass<ILeagueModel>(); } }

		// the league window as LeaguePresenter opens it, and the standings it is given
		private List<GOClanMeta> openLeague(out LeagueWindow window)
		{
			IoCHelper.instantiate<ClanPresenter>().showClan();
			Assert.True(_start.server.runUntil(() => league.myLeague == "bronze", 10));
			List<GOClanMeta> standings = null;
			// The standings handler is hooked before the presenter is created, so the answer sent
			// when the window opens is not missed.
			league.onClanInfoLeagueReceived += x => standings = x;
			IoCHelper.instantiate<LeaguePresenter>();
			window = _start.window<LeagueWindow>();
			Assert.True(_start.server.runUntil(() => standings != null, 10));
			return standings;
		}

		[Fact]
		public void the_league_shows_the_clans_of_the_players_division_by_score_and_which_of_them_the_leader_may_attack()
		{
			LeagueWindow window;
			List<GOClanMeta> standings = openLeague(out window);
			Assert.Equal(new[] { "Black Sails", "Iron Anchors" }, standings.Select(x => x.clanInfo.name));
			// Positions start at 1 and follow the order of the standings, by score.
			Assert.Equal(new[] { 1, 2 }, standings.Select(x => x.position));
			Assert.True(standings[0].isPlayerClan);
			// The player's own clan is marked player_clan, and the other clan in the division is
			// available as a war target.
			Assert.Equal(ClanWarState.player_clan, standings[0].clanWarState);
			Assert.Equal(ClanWarState.available, standings[1].clanWarState);
			window.close();
		}

		[Fact]
		public void a_war_started_from_the_league_is_prepared_for_its_price_and_a_second_one_is_refused()
		{
			LeagueWindow window;
			GOClanMeta enemy = openLeague(out window).Single(x => x.clanInfo.name == "Iron Anchors");
			bool prepared = false;
			_start.server.ioc.getClass<IClanWarModel>().onClanWarPrepare += () => prepared = true;
			// The stash is read before the attack so that the war's price can be taken off it
			// afterwards.
			int stash = _start.player.state.clan.stash.value;

			window.onClanWarClick(enemy);
			ClanWarStartWindow start = _start.window<ClanWarStartWindow>();
			PayElement attack = field<PayElement>(start, "attackButton");
			Assert.True(_start.server.runUntil(() => attack.onClickedCheckSuccess != null, 10)); // hooked in the window's Start
			// requiredClanStash is the price the button shows: with a stash of 5000 and a price of
			// 1000, 4000 is expected.
			int price = attack.requiredClanStash;
			// This invokes what the button runs once its payment check succeeds, which sends the
			// war's start to the server.
			attack.onClickedCheckSuccess();
			Assert.True(_start.server.runUntil(() => prepared, 10));
			// Single fails unless exactly one war exists after the preparation.
			GOClanWar war = _start.player.state.clan.wars.Values.Single();
			Assert.Equal(ClanWarStatus.prepared, war.status);
			Assert.Equal(enemy.clanInfo.id, war.defender);
			Assert.Equal(stash - price, _start.player.state.clan.stash.value);

			bool refused = false;
			league.onWarInitError += () => refused = true;
			// A second clanWarInit against the same enemy, here with 3600, is refused through
			// onWarInitError, and the clan still has only one war.
			league.clanWarInit(enemy.clanInfo.id, 3600);
			Assert.True(_start.server.runUntil(() => refused, 10));
			Assert.Single(_start.player.state.clan.wars);
		}
	}

	/// <summary>The game started in a world where the player's clan (101) fights its war against Iron Anchors (103)</summary>
	public class ClanWarStart : System.IDisposable
	{
		/// <summary>
		/// The world part puts 1001 and 1002 on the attacking side and 1007 alone on the defending
		/// side, all alive and out of battle, with clans 101 and 103 set as each other's target.
		/// </summary>
		private const string War = @"{
			""player"": {""clan"": {""wars"": {""w1"": {""attacker"": ""101"", ""defender"": ""103"", ""status"": ""battle"",
				""started_at"": ""2026-01-01 00:00:00"", ""ended_at"": ""2030-01-01 00:00:00"", ""data"": {
				""attackers"": {""vector"": [""1001"", ""1002""], ""users"": {
					""1001"": {""rank"": ""clan_leader"", ""live"": 1, ""on_battle"": 0, ""is_attacker"": 0, ""battles"": 0, ""victory"": 0, ""target"": ""0""},
					""1002"": {""rank"": ""clan_officer"", ""live"": 1, ""on_battle"": 0, ""is_attacker"": 0, ""battles"": 0, ""victory"": 0, ""target"": ""0""}}},
				""defenders"": {""vector"": [""1007""], ""users"": {
					""1007"": {""rank"": ""clan_leader"", ""live"": 1, ""on_battle"": 0, ""is_attacker"": 0, ""battles"": 0, ""victory"": 0, ""target"": ""0""}}}}}}}},
			""clans"": {""101"": {""war"": {""target"": ""103"", ""side"": ""attackers"", ""status"": ""battle""}},
				""103"": {""war"": {""target"": ""101"", ""side"": ""defenders"", ""status"": ""battle""}}}}";

		/// <summary>
		/// The server is built with the war part in the field initializer, so it exists before the
		/// constructor runs.
		/// </summary>
		public readonly ServerStart server = ServerStart.withWorldParts(War);

		public ClanWarStart()
		{
			// The game must reach the first region before the war state event is dispatched.
			Assert.True(server.toFirstRegion());
			// Running the event immediately means isClanInWar is already true when the first fact
			// starts.
			server.ioc.getClass<IEventDispatcher>().executeEventImmediately("clan_war_get_state");
		}

		public IClanWarModel war { get { return server.ioc.getClass<IClanWarModel>(); } }

		public void Dispose()
		{
			server.Dispose();
		}
	}

	/// <summary>A battle of the clan war found and given up before it starts</summary>
	public class ClanWarSearchTests : IClassFixture<ClanWarStart>
	{
		private readonly ClanWarStart _start;

		public ClanWarSearchTests(ClanWarStart start)
		{
			_start = start;
		}

		[Fact]
		public void the_war_search_matches_the_player_with_a_foe_afloat_and_giving_it_up_frees_both()
		{
			Assert.True(_start.war.isClanInWar);
			string[] matched = null, cancelled = null;
			// matched holds the friend, foe and attacker ids in that order; cancelled holds the
			// attacker and the defender.
			_start.war.onPlayersMatches += (friend, foe, attacker, animate) => matched = new[] { friend, foe, attacker };
			_start.war.onBattleCancel += (attacker, defender, animate) => cancelled = new[] { attacker, defender };

			// ShipsBattleController's search: a GUIClanWarMediator asks for a battle of the war
			GUIClanWarMediator mediator = global::Core.IoCUtility.instantiateWithDependencies<GUIClanWarMediator>(TheGame.ioc);
			bool found = false;
			// initBattle asks for a battle of war w1, and its callback sets found once a battle is
			// found.
			mediator.initBattle("w1", new BattleFlowParameters(), () => found = true);
			Assert.True(_start.server.runUntil(() => found && matched != null, 10));
			Assert.True(mediator.isBattleFound);
			// Player 1001 is both the friend and the attacker, and 1007, the only defender, is the
			// foe.
			Assert.Equal(new[] { "1001", "1007", "1001" }, matched);
			Assert.Equal("1007", mediator.rivalId);

			// Giving up the found battle makes the server cancel it for both sides.
			mediator.unsubscribeBattle();
			Assert.True(_start.server.runUntil(() => cancelled != null, 10));
			Assert.Equal(new[] { "1001", "1007" }, cancelled);
			// After the cancellation the counts are again 2 friends and 1 foe, so neither player
			// was lost to the war.
			Assert.Equal(2, _start.war.friendPlayersCount);
			Assert.Equal(1, _start.war.foePlayersCount);
		}
	}

	/// <summary>A battle of the clan war fought to its end, and the war's end with the last foe sunk</summary>
	public class ClanWarBattleTests : IClassFixture<ClanWarStart>
	{
		private readonly ClanWarStart _start;

		public ClanWarBattleTests(ClanWarStart start)
		{
			_start = start;
		}

		[Fact]
		public void a_war_battle_won_against_the_last_foe_afloat_sinks_him_and_ends_the_war_with_the_players_clan_the_winner()
		{
			bool inBattle = false;
			string[] ended = null;
			string warEnd = null;
			_start.war.onPlayerInBattle += () => inBattle = true;
			_start.war.onBattleEnd += (winner, loser, animate) => ended = new[] { winner, loser };
			_start.war.onClanWarEnd += x => warEnd = x;

			// the battle as GUIClanWarMediator runs it through its battle server: search, start, finish
			BattleServer server = IoCHelper.instantiate<BattleServer>();
			bool found = false;
			// war_id "w1" ties the requested battle to the running war; found is set when the
			// server answers.
			server.requestBattleASYNC("clan_war", new SMBattlePreviewParams { war_id = "w1" }, x => found = true);
			Assert.True(_start.server.runUntil(() => found, 10));
			server.sendStartBattle(false, null, null);
			Assert.True(_start.server.runUntil(() => inBattle, 10));
			// A win with one killed enemy sinks 1007, the only defender afloat, which is what ends
			// the war.
			server.sendFinishBattle(new BattleResult { isWin = true, reason = BattleReason.Finish, enemy_killed = new[] { 0 }, team_killed = new int[0] }, x => { });

			// The war's end is awaited by its id before its result is checked.
			Assert.True(_start.server.runUntil(() => warEnd == "w1", 10));
			Assert.Equal(new[] { "1001", "1007" }, ended);
			GOClanWar war = _start.server.ioc.getClass<IPlayerState>().state.clan.wars["w1"];
			Assert.Equal(ClanWarStatus.finish, war.status);
			// Clan 101, the attacker, is recorded as the winner, and the war model no longer
			// reports a war.
			Assert.Equal("101", war.data.result.winner);
			Assert.False(_start.war.isClanInWar);
		}
	}
}
