/*
 * Exercises the mercenary market through the IMercenaryModel from the shared HeroesStart fixture.
 * A market's offers come in two requests: getMarketShortKeys fills the player's mercenary.markets
 * entry, then getMarketHeroesInfo turns those keys into the MarketHeroGO list. Hiring reports
 * through the onHireSuccess and onHireError events; renting out takes a price that must lie within
 * the range requestPriceRange returns, which equals MathHelper.getRentRange of the hero's
 * BaseWeight. The fixture is shared, so rentals made by one test stay in place for the others.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game.HeroCollection;
using Game.Mercenary;
using GameGUI;
using GameGUI.Windows.Mercenary;
using Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Heroes
{
	/// <summary>The mercenary market from the region's market button: hire another player's hero, rent out your own, claim the rent of a past event.</summary>
	public class MercenaryTests : IClassFixture<HeroesStart>
	{
		private readonly HeroesStart _game;
		private readonly IMercenaryModel _model;

		public MercenaryTests(HeroesStart game)
		{
			_game = game;
			_model = game.start.ioc.getClass<IMercenaryModel>();
		}

		[Fact]
		public void a_mercenary_of_the_market_is_hired_for_its_battles_price()
		{
			// The market list is available at once, with market_1 open.
			Assert.Contains(_model.getAvailableMarkets(), m => m.id == "market_1" && m.status == MarketStatus.open);

			_model.getMarketShortKeys(new MarketFilter { marketId = "market_1" });
			Assert.True(_game.start.runUntil(() => _game.player.state.mercenary.markets.ContainsKey("market_1")));
			// The short keys hold exactly one offer.
			Assert.Equal(new[] { "2002:skeleton_pirate:347:10:4" }, _game.player.state.mercenary.markets["market_1"].list_to_rent.Keys);
			_model.getMarketHeroesInfo();
			Assert.True(_game.start.runUntil(() => _model.getMercListOnMarket().Count == 1));
			MarketHeroGO offer = _model.getMercListOnMarket()[0];
			Assert.Equal("skeleton_pirate", offer.hero.id);
			Assert.Equal(4, offer.battles_left);

			int gold = _game.player.state.wealth.gold;
			bool hired = false;
			_model.onHireSuccess += () => hired = true;
			// Hiring at the offer's own price and name succeeds and costs 20 gold.
			_model.hireHero(2, "skeleton_pirate", offer.price, offer.name, "market_1");

			Assert.True(_game.start.runUntil(() => hired));
			Assert.Equal(gold - 20, _game.player.state.wealth.gold);
			Assert.Equal(1, _model.currentHiringCount);
			// The hired hero shows up in three places: the model's hire list, its holder, and the
			// hero collection as a hired hero.
			HireHeroGO merc = _model.getHireHeroes().Single();
			Assert.Equal("skeleton_pirate", merc.heroId);
			Assert.Equal("2002", merc.holderId);
			Assert.True(merc.hero.isHire());
			Assert.Contains(_game.start.ioc.getClass<IHeroCollectionModel>().allHeroes, h => h.isHire() && h.goHero.HeroName == "skeleton_pirate");
		}

		[Fact]
		public void a_mercenary_is_not_hired_at_another_price()
		{
			int gold = _game.player.state.wealth.gold;
			MercError? error = null;
			_model.onHireError += e => error = e;

			// A price of 1 differs from the offer's, so the server refuses with wrongPrice and no
			// gold is taken.
			_model.hireHero(1, "skeleton_pirate", 1, "2002", "market_1");

			Assert.True(_game.start.runUntil(() => error != null));
			Assert.Equal(MercError.wrongPrice, error);
			Assert.Equal(gold, _game.player.state.wealth.gold);
		}

		[Fact]
		public void an_own_hero_is_rented_out_at_a_price_within_its_range()
		{
			PlayerHero captain = _game.player.state.heroes.by_id["captain"];
			RentPrice range = null;
			// The range comes back through this event, with the hero's id and its RentPrice.
			_model.onMercPrepareRangeLoad += (id, price) => range = price;
			_model.requestPriceRange("captain");
			Assert.True(_game.start.runUntil(() => range != null));
			// The server's range equals the local rule for the hero's BaseWeight, cast to int as
			// the rule takes it.
			RentPrice rule = MathHelper.getRentRange((int) captain.goHero.BaseWeight);
			Assert.Equal(rule.rentMin, range.rentMin);
			Assert.Equal(rule.rentMax, range.rentMax);

			int rented = _model.currentRentCount; // (the other test may have rented out the gunner)
			// One above rentMax is refused: after waiting, the rent count has not moved.
			_model.rentHero("captain", range.rentMax + 1);
			_game.start.runUntil(() => false, 2);
			Assert.Equal(rented, _model.currentRentCount);

			// rentMin lies inside the range, so the rental is stored at that price and the hero
			// drops out of the list of heroes that can still be rented out.
			_model.rentHero("captain", range.rentMin);
			Assert.True(_game.start.runUntil(() => _model.currentRentCount == rented + 1));
			Assert.Equal(range.rentMin, (int) _game.player.state.merc_event.rent_list["captain"].rent_price);
			Assert.True(_game.player.state.heroes.by_id["captain"].isOnRent());
			Assert.DoesNotContain(_model.getAvailablePrepareMercsHero(), h => h.id == "captain");
		}

		[Fact]
		public void the_price_of_a_hero_rented_out_is_changed_in_the_rented_heroes_window_within_its_range()
		{
			RentPrice range = MathHelper.getRentRange((int) _game.player.state.heroes.by_id["gunner"].goHero.BaseWeight);
			_model.rentHero("gunner", range.rentMin);
			// The gunner is rented out at rentMin first, so that its item is there in the rented
			// heroes' window.
			Assert.True(_game.start.runUntil(() => _game.player.state.merc_event.rent_list.ContainsKey("gunner")));

			// the market list's item of the rented heroes opens their window
			IoCHelper.instantiate<MercenaryPresenter>().openMarketList();
			IGUIManager gui = _game.start.ioc.getClass<IGUIManager>();
			Assert.True(_game.start.runUntil(() => gui.currentWindow is MarketListWindow));
			// The market items are told apart by the type in their private Data, and only the
			// heroes one opens the rented heroes' window.
			MarketItem heroes = field<List<MarketItem>>(gui.currentWindow, "_markets").First(x => field<MarketItemGO>(x, "Data").type == MarketType.heroes);
			Engine.frame(); // (an item hooks its button at its Start)
			field<Button>(heroes, "_action").onClick.Invoke();
			Assert.True(_game.start.runUntil(() => gui.currentWindow is MercRentHeroWindow));
			RentHeroItem gunner = field<List<RentHeroItem>>(gui.currentWindow, "_heroes").Single(x => x.Data.hero.id == "gunner");

			// a price out of the range is shown as such and kept from the server; one in it is the hero's
			field<GameGUI.Windows.Chat.CustomInputField>(gunner, "_newPrice").text = (range.rentMax + 1).ToString();
			// Return submits the typed price; the next frame lets the item show whether it is
			// valid.
			Engine.pressKey(KeyCode.Return);
			Engine.frame();
			Assert.True(field<GameObject>(gunner, "_priceNotValid").activeSelf);
			field<GameGUI.Windows.Chat.CustomInputField>(gunner, "_newPrice").text = range.rentMax.ToString();
			Engine.pressKey(KeyCode.Return);
			// rentMax is still within the range, so the new price reaches the rent list and the
			// invalid mark is hidden again.
			Assert.True(_game.start.runUntil(() => (int) _game.player.state.merc_event.rent_list["gunner"].rent_price == range.rentMax));
			Assert.False(field<GameObject>(gunner, "_priceNotValid").activeSelf);
		}

		[Fact]
		public void the_rent_of_a_past_event_is_claimed_once()
		{
			// The fixture's player starts with the rent of a past event waiting to be claimed.
			Assert.True(_model.isClaimAvalible());
			IoCHelper.instantiate<MercenaryPresenter>().openRewardWindow();
			Assert.IsType<MercRewardWindow>(_game.start.ioc.getClass<IGUIManager>().currentWindow);
			int gold = _game.player.state.wealth.gold;

			_model.claimReward();

			// After one claim the reward is no longer claimable and 120 gold has been added.
			Assert.True(_game.start.runUntil(() => !_model.isClaimAvalible()));
			Assert.Equal(gold + 120, _game.player.state.wealth.gold);
		}
	}
}
