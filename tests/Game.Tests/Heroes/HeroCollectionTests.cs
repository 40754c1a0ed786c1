/*
 * Checks the hero collection, upgrading, enhancing, the stamina skip and gear flows on a
 * HeroesStart that an xUnit fixture shares across the class, so the player state persists from one
 * test to the next. Each action goes through IHeroCollectionModel or IGearModel, and runUntil then
 * waits for the player state to change. Refused actions are checked by running two seconds and
 * asserting that nothing changed. The window tests open their window through
 * HeroCollectionPresenter and close it at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game.HeroCollection;
using GameGUI;
using GameGUI.Windows.Gear;
using GameGUI.Windows.HeroCollection;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Heroes
{
	/// <summary>The hero collection from the menu's "collection" button; upgrading a hero; gear on a hero's slot.</summary>
	public class HeroCollectionTests : IClassFixture<HeroesStart>
	{
		private readonly HeroesStart _game;
		private readonly IHeroCollectionModel _model;

		public HeroCollectionTests(HeroesStart game)
		{
			_game = game;
			_model = game.start.ioc.getClass<IHeroCollectionModel>();
		}

		/// <summary>
		/// Reads the player's current state on each call, so checks made after an action see the
		/// updated hero and not one captured earlier.
		/// </summary>
		private PlayerHero hero(string id)
		{
			return _game.player.state.heroes.by_id[id];
		}

		[Fact]
		public void the_collection_button_opens_the_collection_of_the_worlds_heroes()
		{
			IoCUtility.instantiateWithDependencies<HeroCollectionPresenter>(TheGame.ioc);

			// The window is current right after the presenter is made, with no wait, and it opens
			// on the Collected tab.
			HeroCollectionWindow window = (HeroCollectionWindow) _game.start.ioc.getClass<IGUIManager>().currentWindow;
			Assert.IsType<HeroCollectionWindow>(window);
			Assert.Equal(Tabs.Collected, window.tabsPanel.currentTab);
			// The heroes that are unlocked and above level 0, sorted by id, are exactly the three
			// team heroes.
			Assert.Equal(new[] { "captain", "gunner", "navigator" }, _model.heroes.Where(h => !h.isLocked() && h.l > 0).Select(h => h.id).OrderBy(x => x));
			Assert.True(_model.heroes.Single(h => h.id == "spanish_soldier").isLocked());
			Assert.Equal(hero("captain").l, _model.heroes.Single(h => h.id == "captain").l);
			window.close(true, false);
		}

		[Fact]
		public void the_collections_inventory_button_lists_the_players_gear_items()
		{
			IoCUtility.instantiateWithDependencies<HeroCollectionPresenter>(TheGame.ioc);
			IGUIManager gui = _game.start.ioc.getClass<IGUIManager>();
			field<Button>(gui.currentWindow, "_inventoryButton").onClick.Invoke();

			GearWindow window = Assert.IsType<GearWindow>(gui.currentWindow);
			GearInventorySubWindow inventory = field<GearInventorySubWindow>(window, "_inventoryInstance");
			Dictionary<string, int> owned = _game.player.state.inventory.by_type["gear"];
			// Inventory ids have the form item:tier, as in "pistol_1:1". The listed ids are sorted
			// so they can be compared with the owned ones.
			List<string> listed = field<List<GearWrapper>>(inventory, "_inventoryList").Select(w => w.inventoryId).OrderBy(x => x).ToList();
			Assert.Contains("pistol_1:1", listed);
			// Only owned entries whose count is above zero are listed, each once whatever its
			// count, and there is one GearItem per listed entry.
			Assert.Equal(owned.Where(item => item.Value > 0).Select(item => item.Key).OrderBy(x => x), listed);
			Assert.Equal(owned.Count(item => item.Value > 0), field<List<GearItem>>(inventory, "_items").Count);
			window.close(true, false);
		}

		[Fact]
		public void upgrading_a_hero_spends_the_levels_exp_and_gold_and_raises_its_stats()
		{
			PlayerHero before = hero("captain");
			float damage = before.goHero.BaseDamage;
			int gold = _game.player.state.wealth.gold;
			Assert.True(before.isUpgradable(_game.start.ioc.getClass<IHeroesLibrary>()));
			// Going from level 5 to 6 takes the 500 exp of ExpToLevelUp and 600 gold. The 150 exp
			// checked below is what is left after the 500 are taken.
			Assert.Equal(500, before.goHero.ExpToLevelUp);
			Assert.Equal(600, before.goHero.UpgradePrice.gold);

			// what the hero info window's upgrade button does once the price is checked
			_model.upgrade("captain");

			Assert.True(_game.start.runUntil(() => hero("captain").l == 6));
			PlayerHero after = hero("captain");
			Assert.Equal(150, after.exp);
			Assert.Equal(gold - 600, _game.player.state.wealth.gold);
			// level 6 of captain.json, enhanced once (x1.1)
			Assert.Equal(67.2f * 1.1f, after.goHero.BaseDamage, 3);
			Assert.True(after.goHero.BaseDamage > damage);
			Assert.Equal(6, _model.heroes.Single(h => h.id == "captain").l);
		}

		[Fact]
		public void a_hero_without_the_levels_exp_is_not_upgraded()
		{
			PlayerHero gunner = hero("gunner");
			Assert.False(gunner.isUpgradable(_game.start.ioc.getClass<IHeroesLibrary>()));
			int gold = _game.player.state.wealth.gold;

			_model.upgrade("gunner");
			_game.start.runUntil(() => false, 2);

			// Refused: gunner stays at level 3 with 120 exp, and the gold does not change.
			Assert.Equal(3, hero("gunner").l);
			Assert.Equal(120, hero("gunner").exp);
			Assert.Equal(gold, _game.player.state.wealth.gold);
		}

		[Fact]
		public void enhancing_a_hero_pays_the_rarity_price_and_multiplies_its_stats()
		{
			// gunner: uncommon, level 3, not enhanced; level_1 asks for level 3 and 10 battle points for uncommon
			IHeroesLibrary library = _game.start.ioc.getClass<IHeroesLibrary>();
			PlayerHero gunner = hero("gunner");
			float health = gunner.goHero.BaseMaxHealth;
			int points = _game.player.state.wealth.battle_points;
			Assert.Equal(10, gunner.goHero.EnhanceBattlePointsPrice.battle_points);
			bool upgradable, enhanceable, skippable;
			int needLevel;
			// heroChangeable reports its answers through out parameters, and only enhanceable is
			// read here.
			_model.heroChangeable(gunner, out upgradable, out enhanceable, out needLevel, out skippable);
			Assert.True(enhanceable);

			_model.enhance("gunner", Game.Auxiliary.Recompense.battle_points);

			Assert.True(_game.start.runUntil(() => hero("gunner").enhancement == 1));
			Assert.Equal(points - 10, _game.player.state.wealth.battle_points);
			// The new health is the old health times the library's bonus at
			// enhancementBonuses[1]["3"], compared to 2 decimal places.
			Assert.Equal(health * library.enhanceBonuses[1]["3"], hero("gunner").goHero.BaseMaxHealth, 2);
		}

		[Fact]
		public void a_hero_below_the_enhancements_level_is_not_enhanced()
		{
			// navigator: level 2, level_1 asks for level 3
			bool upgradable, enhanceable, skippable;
			int needLevel;
			_model.heroChangeable(hero("navigator"), out upgradable, out enhanceable, out needLevel, out skippable);
			Assert.False(enhanceable);
			// needLevel tells the level the enhancement asks for, 3, while navigator is at 2.
			Assert.Equal(3, needLevel);
			int points = _game.player.state.wealth.battle_points;

			_model.enhance("navigator", Game.Auxiliary.Recompense.battle_points);
			_game.start.runUntil(() => false, 2);

			Assert.Equal(0, hero("navigator").enhancement);
			Assert.Equal(points, _game.player.state.wealth.battle_points);
		}

		[Fact]
		public void a_heroes_stamina_recovery_is_skipped_free_once_then_for_its_premium_price()
		{
			// gunner: 80 of 100 stamina; navigator and captain: 50, their next parts at the world's far time (a skip at the max price, 100)
			int premium = _game.player.state.wealth.premium;
			// A null price means the skip is free. Using the free skip sets not_free_skip_stamina,
			// so navigator's skip then costs the full 100 premium.
			Assert.Null(_model.skipRecoverPrice(hero("gunner")));
			_model.skipRecover("gunner");
			Assert.True(_game.start.runUntil(() => hero("gunner").stamina == 100));
			Assert.True(_game.player.state.getGlobalFlag(Game.Quest.GlobalFlags.not_free_skip_stamina));

			Assert.Equal(100, _model.skipRecoverPrice(hero("navigator")).premium);
			_model.skipRecover("navigator");
			Assert.True(_game.start.runUntil(() => hero("navigator").stamina == 100));
			Assert.Equal(premium - 100, _game.player.state.wealth.premium);

			// the premium left is not the captain's price: refused
			_model.skipRecover("captain");
			_game.start.runUntil(() => false, 2);
			Assert.Equal(50, hero("captain").stamina);
			Assert.Equal(premium - 100, _game.player.state.wealth.premium);
		}

		[Fact]
		public void equipping_gear_takes_it_from_the_inventory_and_adds_its_bonus()
		{
			IGearModel gear = _game.start.ioc.getClass<IGearModel>();
			PlayerHero navigator = hero("navigator");
			float damage = navigator.goHero.BaseDamage;
			GearWrapper slot = gear.wrapHeroGear(navigator.goHero)[0];
			Assert.Equal("cutlass_1:1", slot.inventoryId);
			Assert.Equal(GearStatus.Obtained, slot.status);

			gear.heroAddGear("navigator", 0, GOInventoryType.gear_item, slot.inventoryId);

			Assert.True(_game.start.runUntil(() => hero("navigator").gear[0].equipped == 1));
			// Equipping takes one cutlass_1:1, leaving 1, and adds 5 to navigator's base damage.
			Assert.Equal(1, _game.player.state.inventory.by_type["gear"]["cutlass_1:1"]);
			Assert.Equal(damage + 5, hero("navigator").goHero.BaseDamage, 3);
			Assert.Equal(GearStatus.Equipped, gear.wrapHeroGear(hero("navigator").goHero)[0].status);
		}

		[Fact]
		public void gear_of_a_tier_above_the_heroes_gear_level_is_not_equipped()
		{
			IGearModel gear = _game.start.ioc.getClass<IGearModel>();
			// gunner's gear level 0 asks for cutlass_1 of tier 1 on slot 0; the inventory holds some of tier 2
			int count = _game.player.state.inventory.by_type["gear"]["cutlass_1:2"];
			Assert.True(count > 0);
			float damage = hero("gunner").goHero.BaseDamage;

			// Tier 2 on a slot that asks for tier 1 is refused: nothing is equipped, and the count
			// and the damage stay as before.
			gear.heroAddGear("gunner", 0, GOInventoryType.gear_item, "cutlass_1:2");
			_game.start.runUntil(() => false, 2);

			Assert.Equal(0, hero("gunner").gear[0].equipped);
			Assert.Equal(count, _game.player.state.inventory.by_type["gear"]["cutlass_1:2"]);
			Assert.Equal(damage, hero("gunner").goHero.BaseDamage);
		}
	
		[Fact]
		public void a_crafted_item_fills_the_last_slot_and_the_hero_is_fused_to_the_next_gear_level()
		{
			IGearModel gear = _game.start.ioc.getClass<IGearModel>();
			// captain's gear level 1 asks for cutlass_1:2 and pistol_1:2; pistol_1:2 is made of two pistol_1:1 for 500 gold
			GearWrapper pistol = gear.wrapHeroGear(hero("captain").goHero)[1];
			Assert.Equal("pistol_1:2", pistol.inventoryId);
			Assert.Equal(GearStatus.CraftableNow, pistol.status);
			int gold = _game.player.state.wealth.gold;
			int parts = _game.player.state.inventory.by_type["gear"]["pistol_1:1"];

			GearWrapper made = null;
			// gearCraft hands the made wrapper to the callback. Making it consumes two pistol_1:1
			// and 500 gold and gives one pistol_1:2.
			gear.gearCraft(pistol, x => made = x);

			Assert.True(_game.start.runUntil(() => made != null));
			Assert.Equal(GearStatus.Obtained, made.status);
			Assert.Equal(1, _game.player.state.inventory.by_type["gear"]["pistol_1:2"]);
			Assert.Equal(parts - 2, _game.player.state.inventory.by_type["gear"]["pistol_1:1"]);
			Assert.Equal(gold - 500, _game.player.state.wealth.gold);

			// Both slots of gear level 1 must be equipped before canFuse is true.
			gear.heroAddGear("captain", 0, GOInventoryType.gear_item, "cutlass_1:2");
			gear.heroAddGear("captain", 1, GOInventoryType.gear_item, "pistol_1:2");
			Assert.True(_game.start.runUntil(() => hero("captain").gear.All(x => x.equipped == 1)));
			Assert.True(gear.canFuse(hero("captain").gear_level, gear.wrapHeroGear(hero("captain").goHero)));
			float health = hero("captain").goHero.BaseMaxHealth;
			gold = _game.player.state.wealth.gold;
			Assert.Equal(1800, hero("captain").goHero.UpgradeGearPrice.gold);

			// Fusing costs the 1800 of UpgradeGearPrice, raises gear_level from 1 to 2, empties
			// the gear slots and raises base health.
			gear.heroFuse("captain");

			Assert.True(_game.start.runUntil(() => hero("captain").gear_level == 2));
			Assert.Equal(gold - 1800, _game.player.state.wealth.gold);
			Assert.Empty(hero("captain").gear);
			Assert.True(hero("captain").goHero.BaseMaxHealth > health);
		}
	}
}
