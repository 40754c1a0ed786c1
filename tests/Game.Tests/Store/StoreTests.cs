using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameGUI.Screens;
using GameGUI.Windows.DailyReward;
using Platform.Store;
using Core;
using Game.Store;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.TechTree;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Store
{
	/// <summary>The store from the start: categories, buying with currency, the redirect, real money, boosters.</summary>
	public class StoreTests : IClassFixture<ServerStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		public StoreTests(ServerStart start)
		{
			_start = start;
			Assert.True(_start.toFirstRegion());
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
		}

		private ShopWindow openStore(ProductCategory category)
		{
			StoreHelper.showStore(category);
			Assert.True(_start.runUntil(() => _gui.currentWindow is ShopWindow window && window.category == category));
			return (ShopWindow) _gui.currentWindow;
		}

		private static ShopIItem item(ShopWindow window, string id)
		{
			return window.GetComponentsInChildren<ShopIItem>(true).First(x => x.Data != null && x.Data.itemId == id);
		}

		private void closeWindows()
		{
			while (_gui.currentWindow != null)
			{
				_gui.currentWindow.close(true, false);
				Engine.frame();
			}
		}

		[Fact]
		public void buying_a_gold_pack_with_premium_takes_its_price_and_gives_its_gold()
		{
			ShopWindow window = openStore(ProductCategory.gold);
			int gold = _player.state.wealth.gold, premium = _player.state.wealth.premium;

			item(window, "gold_pile").buyButton.button.onClick.Invoke();

			Assert.True(_start.runUntil(() => _player.state.wealth.gold == gold + 2000));
			Assert.Equal(premium - 20, _player.state.wealth.premium);
			closeWindows();
		}

		// the chests' store items (ChestShopItem) do not lay out headless (their prefab's "Back" child is not there): the chest
		// is bought the way ShopPresenter's buy handler does it, from the heroes category's items
		private void buyChest(string id)
		{
			StoreScreenModel model = IoCHelper.instantiate<StoreScreenModel>();
			ProductWrapper chest = default(ProductWrapper);
			model.getStoreItems(ProductCategory.heroes, items => chest = items.First(x => x.id == id));
			model.purchase(chest, null, null);
		}

		private int heroCards()
		{
			return _player.state.heroes.by_id.Values.Sum(x => x.exp);
		}

		[Fact]
		public void buying_a_chest_with_gold_opens_it_and_gives_hero_cards_by_its_drop_rules()
		{
			int gold = _player.state.wealth.gold, cards = heroCards();
			int captain = _player.state.heroes.by_id["captain"].exp;

			buyChest("wooden_chest");

			Assert.True(_start.runUntil(() => heroCards() > cards));
			Assert.Equal(gold - 1000, _player.state.wealth.gold);
			// all_of: 1-2 cards of a common hero (any of the common column), one_of: 1 card of a rare one (the captain)
			Assert.Equal(captain + 1, _player.state.heroes.by_id["captain"].exp);
			Assert.InRange(heroCards() - cards - 1, 1, 2);

			int left;
			_player.state.inventory.by_type["booster"].TryGetValue("wooden_chest", out left);
			Assert.Equal(0, left);
		}

		[Fact]
		public void buying_without_enough_gold_opens_the_warning_that_leads_to_the_gold_store()
		{
			int gold = _player.state.wealth.gold;

			buyChest("captains_chest");

			SimpleWarningWindow warning = _gui.currentWindow as SimpleWarningWindow;
			Assert.NotNull(warning);
			Assert.Equal(SimpleWarningWindow.ResourceType.NoGold, warning.ErrorType);
			// the same buy again while the warning is open leaves that warning shown
			buyChest("captains_chest");
			Assert.Same(warning, _gui.currentWindow);
			Assert.True(warning.gameObject.activeSelf);
			// (MessageBoxWindow.Awake stops headless before it hooks okButton: its OK handler is called as the button would)
			_start.runUntil(() => false, 2); // the dialog's safe time against stray clicks
			warning.okHandle();
			Assert.True(_start.runUntil(() => _gui.currentWindow is ShopWindow shop && shop.category == ProductCategory.gold));
			Assert.Equal(gold, _player.state.wealth.gold);
			closeWindows();
		}

		[Fact]
		public void a_real_money_pack_goes_to_the_store_binding_and_is_answered_unpaid()
		{
			List<string> errors = new List<string>();
			IStoreBinding store = _start.ioc.getClass<IStoreBinding>();
			store.onPurchaseError += (transaction, product, error) => errors.Add(product + ": " + error);
			// the products of the platform's store, as GameController.updatePurchaseProducts asks for them (nothing calls it yet)
			store.updateProducts(null, error => errors.Add(error));
			int premium = _player.state.wealth.premium;
			Assert.True(_start.runUntil(() => store.getProducts() != null));

			// a real-money item has no price headless (the store stand-in prices nothing), so its store item stays locked:
			// it is bought the way ShopPresenter's buy handler does it
			StoreScreenModel model = IoCHelper.instantiate<StoreScreenModel>();
			ProductWrapper pack = default(ProductWrapper);
			model.getStoreItems(ProductCategory.premium, items => pack = items.First(x => x.id == "starter_pack"));
			model.purchase(pack, null, null);

			Assert.True(_start.runUntil(() => errors.Count > 0));
			Assert.Equal(new[] { "com.pirates.starter: cancelled" }, errors);
			Assert.Equal(premium, _player.state.wealth.premium);
		}

		[Fact]
		public void a_ship_is_bought_from_the_ship_windows_store_and_the_next_one_can_not_be_paid()
		{
			TechTreeScreen.openPlayerShip();
			Assert.True(_start.runUntil(() => _gui.currentScreen is TechTreeScreen && _gui.currentScreen.isReady && _gui.currentWindow is ShipInfoWindow));
			field<Button>(_gui.currentWindow, "_buyAnotherShip").onClick.Invoke();
			ShopWindow window = null;
			Assert.True(_start.runUntil(() => (window = _gui.currentWindow as ShopWindow) != null && window.category == ProductCategory.ship));
			int premium = _player.state.wealth.premium;

			// the store has every ship but the player's own (packs.json: 100 premium each)
			item(window, "brigantine").buyButton.button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.ident == "brigantine"));
			Assert.Equal(premium - 100, _player.state.wealth.premium);
			Assert.Equal(new[] { "hero_crit" }, _player.state.tech_tree.buffs.Keys);

			// the store opens again with the sloop, which the premium left can't pay
			Assert.True(_start.runUntil(() => (window = _gui.currentWindow as ShopWindow) != null && window.GetComponentsInChildren<ShopIItem>(true).Any(x => x.Data != null && x.Data.itemId == "sloop")));
			item(window, "sloop").buyButton.button.onClick.Invoke();
			Assert.Equal(SimpleWarningWindow.ResourceType.NoPremium, Assert.IsType<SimpleWarningWindow>(_gui.currentWindow).ErrorType);
			_start.runUntil(() => false, 1);
			Assert.Equal("brigantine", _player.state.tech_tree.ident);
			Assert.Equal(premium - 100, _player.state.wealth.premium);
			closeWindows();
			_gui.openPreviousScreen();
			Assert.True(_start.runUntil(() => _gui.currentScreen != null && _gui.currentScreen.name == ServerStart.FirstRegion && _gui.currentScreen.isReady));
		}

		[Fact]
		public void the_daily_reward_is_started_and_claimed_once_a_day()
		{
			TheGame.ioc.instantiateWithDependencies<DailyRewardPresenter>();
			Assert.True(_start.runUntil(() => _gui.currentWindow is DailyRewardListWindow));
			DailyRewardItem daily = ((DailyRewardListWindow) _gui.currentWindow).GetComponentsInChildren<DailyRewardItem>(true).First(x => x.id == "daily_1");
			Engine.frame();
			Button claim = field<Button>(daily, "_claimButton");
			Assert.False(claim.gameObject.activeSelf);
			int gold = _player.state.wealth.gold;

			field<PayElement>(daily, "_startButton").button.onClick.Invoke();
			Assert.True(_start.runUntil(() => claim.gameObject.activeSelf));
			claim.onClick.Invoke();

			Assert.True(_start.runUntil(() => _player.state.wealth.gold == gold + 300));
			Assert.False(claim.gameObject.activeSelf);
			Assert.False(field<PayElement>(daily, "_startButton").gameObject.activeSelf);
			closeWindows();
		}
	}
}
