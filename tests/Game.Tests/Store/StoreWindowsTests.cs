using System.Linq;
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
			// the start's direct message, and the current offer that opens by itself at the first idle moment
			int idleFrames = 0;
			Assert.True(_start.runUntil(() =>
			{
				closeWindows();
				return ++idleFrames > 10;
			}));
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
	}

	/// <summary>The current offer, from a start of its own</summary>
	public class CurrentOfferTests
	{
		[Fact]
		public void the_current_offer_opens_by_itself_once_the_game_has_started_and_seen_once_does_not_come_back()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// the offers' waiter starts once the platform store's products are in and the game has started
				OfferWindow offer = null;
				Assert.True(start.runUntil(() =>
				{
					offer = gui.currentWindow as OfferWindow;
					if (offer == null && gui.currentWindow != null)
						gui.currentWindow.close(true, false);
					return offer != null && offer.isShowed;
				}));
				Assert.Equal("offer/starter_pack/title", field<TMPro.TextMeshProUGUI>(offer, "_title").text);
				// a real-money offer: the platform store stand-in prices nothing, so it cannot be bought
				Assert.True(offer.isLocked);
				offer.close(true, false);

				start.runUntil(() => false, 2);
				Assert.Null(gui.currentWindow);
			}
		}
	}
}
