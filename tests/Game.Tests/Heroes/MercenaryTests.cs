using System.Linq;
using Core;
using Data.GameObjects;
using Game.HeroCollection;
using Game.Mercenary;
using GameGUI;
using GameGUI.Windows.Mercenary;
using Helpers;
using Xunit;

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
			Assert.Contains(_model.getAvailableMarkets(), m => m.id == "market_1" && m.status == MarketStatus.open);

			_model.getMarketShortKeys(new MarketFilter { marketId = "market_1" });
			Assert.True(_game.start.runUntil(() => _game.player.state.mercenary.markets.ContainsKey("market_1")));
			Assert.Equal(new[] { "2002:skeleton_pirate:347:10:4" }, _game.player.state.mercenary.markets["market_1"].list_to_rent.Keys);
			_model.getMarketHeroesInfo();
			Assert.True(_game.start.runUntil(() => _model.getMercListOnMarket().Count == 1));
			MarketHeroGO offer = _model.getMercListOnMarket()[0];
			Assert.Equal("skeleton_pirate", offer.hero.id);
			Assert.Equal(4, offer.battles_left);

			int gold = _game.player.state.wealth.gold;
			bool hired = false;
			_model.onHireSuccess += () => hired = true;
			_model.hireHero(2, "skeleton_pirate", offer.price, offer.name, "market_1");

			Assert.True(_game.start.runUntil(() => hired));
			Assert.Equal(gold - 20, _game.player.state.wealth.gold);
			Assert.Equal(1, _model.currentHiringCount);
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
			_model.onMercPrepareRangeLoad += (id, price) => range = price;
			_model.requestPriceRange("captain");
			Assert.True(_game.start.runUntil(() => range != null));
			RentPrice rule = MathHelper.getRentRange((int) captain.goHero.BaseWeight);
			Assert.Equal(rule.rentMin, range.rentMin);
			Assert.Equal(rule.rentMax, range.rentMax);

			_model.rentHero("captain", range.rentMax + 1);
			_game.start.runUntil(() => false, 2);
			Assert.Equal(0, _model.currentRentCount);

			_model.rentHero("captain", range.rentMin);
			Assert.True(_game.start.runUntil(() => _model.currentRentCount == 1));
			Assert.Equal(range.rentMin, (int) _game.player.state.merc_event.rent_list["captain"].rent_price);
			Assert.True(_game.player.state.heroes.by_id["captain"].isOnRent());
			Assert.DoesNotContain(_model.getAvailablePrepareMercsHero(), h => h.id == "captain");
		}

		[Fact]
		public void the_rent_of_a_past_event_is_claimed_once()
		{
			Assert.True(_model.isClaimAvalible());
			IoCHelper.instantiate<MercenaryPresenter>().openRewardWindow();
			Assert.IsType<MercRewardWindow>(_game.start.ioc.getClass<IGUIManager>().currentWindow);
			int gold = _game.player.state.wealth.gold;

			_model.claimReward();

			Assert.True(_game.start.runUntil(() => !_model.isClaimAvalible()));
			Assert.Equal(gold + 120, _game.player.state.wealth.gold);
		}
	}
}
