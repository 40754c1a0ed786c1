using System.Linq;
using System.Reflection;
using Game;
using Game.Tests.Utilities;
using GameGUI;
using Game.Store;
using GameGUI.Windows;
using GameGUI.Windows.LevelUp;
using GameGUI.Windows.VIPStatusLevelUp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Store
{
	/// <summary>The store's other windows from the start: level-up, VIP level-up, the current offer.</summary>
	public class StoreWindowsTests : IClassFixture<ServerStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		public StoreWindowsTests(ServerStart start)
		{
			_start = start;
			Assert.True(_start.toFirstRegion());
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
			closeWindows(); // the start's direct message
		}

		private void closeWindows()
		{
			while (_gui.currentWindow != null)
			{
				_gui.currentWindow.close(true, false);
				Engine.frame();
			}
		}

		// buys a pack of the gold store with its buy button
		private void buyPack(string id)
		{
			StoreHelper.showStore(ProductCategory.gold);
			Assert.True(_start.runUntil(() => _gui.currentWindow is ShopWindow));
			int premium = _player.state.wealth.premium;
			((ShopWindow) _gui.currentWindow).GetComponentsInChildren<ShopIItem>(true).First(x => x.Data != null && x.Data.itemId == id)
				.buyButton.button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.wealth.premium < premium));
		}

		[Fact]
		public void gaining_a_level_by_exp_shows_the_level_up_window_with_the_new_level()
		{
			Assert.Equal(7, _player.state.level);
			// 1250 + 200 exp: past the 1435 of level 8 (settings' user_exp: 150 a level and 5 a step)
			buyPack("ships_log");
			Assert.Equal(8, _player.state.level);
			// (it comes over the store: the store is not modal)

			Assert.True(_start.runUntil(() => _gui.currentWindow is LevelUpWindow));
			Assert.Equal("8", field<Text>(_gui.currentWindow, "_levelText").text);
			closeWindows();
		}

		[Fact]
		public void gaining_vip_points_raises_both_vip_levels_and_shows_them_one_after_the_other()
		{
			// 100 vip points: the first level of collection (100) and of payments (50)
			buyPack("captains_favour");
			Assert.Equal(1, _player.state.vip_status.collection);
			Assert.Equal(1, _player.state.vip_status.payments);
			closeWindows();

			Assert.True(_start.runUntil(() => _gui.currentWindow is VIPStatusLevelUpWindow));
			VIPStatusLevelUpWindow window = (VIPStatusLevelUpWindow) _gui.currentWindow;
			Assert.Equal("1", field<Text>(window, "_levelPaymentsText").text);
			Assert.True(field<GameObject>(window, "_paymentsHead").activeSelf);
			window.close();
			Assert.True(field<GameObject>(window, "_collectionsHead").activeSelf);
			window.close();
			Engine.frame();
			Assert.Null(_gui.currentWindow);
		}

		[Fact]
		public void the_current_offer_opens_by_itself_once_the_store_products_are_in()
		{
			// GameController.updatePurchaseProducts (called by nothing yet) loads the platform store's products; the offers'
			// waiter starts once they are in and the game has started
			IGameController game = _start.ioc.getClass<IGameController>();
			game.GetType().GetMethod("updatePurchaseProducts", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, new object[] {""});

			Assert.True(_start.runUntil(() => _gui.currentWindow is OfferWindow window && window.isShowed));
			OfferWindow offer = (OfferWindow) _gui.currentWindow;
			Assert.Equal("offer/starter_pack/title", field<TMPro.TextMeshProUGUI>(offer, "_title").text);
			// a real-money offer: the platform store stand-in prices nothing, so it cannot be bought
			Assert.True(offer.isLocked);
			closeWindows();

			// seen once: it does not come back
			_start.runUntil(() => false, 2);
			Assert.Null(_gui.currentWindow);
		}
	}
}
