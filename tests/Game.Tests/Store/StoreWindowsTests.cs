using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game;
using Game.Tests.Utilities;
using GameGUI;
using Game.Store;
using Platform.Store;
using GameGUI.Windows;
using GameGUI.Windows.LevelUp;
using GameGUI.Windows.VIPStatusLevelUp;
using GameGUI.Windows.VIPStatus;
using GameGUI.Screens;
using GameGUI.Panels.Transition;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Store
{
	/// <summary>The store's other windows from the start: level-up, VIP level-up, the current offer.</summary>
	public class StoreWindowsTests : IClassFixture<ServerStart>
	{
		/// <summary>
		/// One start for the class. The level and VIP checks below assume no other test of the
		/// class gives exp or VIP points.
		/// </summary>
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
			Assert.True(_start.closeWindows());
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
			// Each call opens the gold store again, so it can follow closeWindows.
			StoreHelper.showStore(ProductCategory.gold);
			Assert.True(_start.runUntil(() => _gui.currentWindow is ShopWindow));
			// Read after the store opens. The wait below then needs a pack that costs premium.
			int premium = _player.state.wealth.premium;
			((ShopWindow) _gui.currentWindow).GetComponentsInChildren<ShopIItem>(true).First(x => x.Data != null && x.Data.itemId == id)
				.buyButton.button.onClick.Invoke();
			// The purchase is taken as done once premium drops.
			Assert.True(_start.runUntil(() => _player.state.wealth.premium < premium));
		}

		[Fact]
		public void gaining_a_level_by_exp_shows_the_level_up_window_with_the_new_level()
		{
			// Level 7 holds only while this fixture has bought no exp yet.
			Assert.Equal(7, _player.state.level);
			// 1250 + 200 exp: past the 1435 of level 8 (settings' user_exp: 150 a level and 5 a step)
			buyPack("ships_log");
			// The level is already raised by the answer that took the premium, so there is no
			// wait.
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
			// The VIP window waits for the store to close, so it comes only after this.
			closeWindows();

			Assert.True(_start.runUntil(() => _gui.currentWindow is VIPStatusLevelUpWindow));
			VIPStatusLevelUpWindow window = (VIPStatusLevelUpWindow) _gui.currentWindow;
			Assert.Equal("1", field<Text>(window, "_levelPaymentsText").text);
			Assert.True(field<GameObject>(window, "_paymentsHead").activeSelf);
			// The first close keeps the window and switches it from payments to collection. The
			// second close ends it.
			window.close();
			Assert.True(field<GameObject>(window, "_collectionsHead").activeSelf);
			window.close();
			// One frame for the manager to move past the closed window.
			Engine.frame();
			Assert.NotSame(window, _gui.currentWindow);
		}

		[Fact]
		public void the_quest_tabs_vip_payments_button_shows_every_payments_level_with_the_players_own_marked()
		{
			TransitionPanel panel = SceneObjects.SceneObjectInstance<TransitionPanel>.instance;
			// The quest button opens its sub-buttons. vip_payments takes a click through
			// OnPointerClick with a bare event.
			panel.transform.Find("quest").GetComponent<TransitionButton>().button.onClick.Invoke();
			panel.GetComponentsInChildren<TransitionSubbutton>(true).Single(x => x.name == "vip_payments").button.OnPointerClick(new PointerEventData(null));

			Assert.True(_start.runUntil(() => _gui.currentWindow is VIPStatusInfoWindow));
			// Read from the state, since the VIP test may have raised payments to 1 first.
			int current = _player.state.vip_status.payments;
			VIPStatusInfoViewItem[] levels = ((VIPStatusInfoWindow) _gui.currentWindow).GetComponentsInChildren<VIPStatusInfoViewItem>(true).Where(x => x.Data != null).ToArray();
			// vip_status.json: two levels of payments, 50 and 300 vip points
			Assert.Equal(new[] {1, 2}, levels.Select(x => x.Data.level).OrderBy(x => x));
			Assert.Equal("300", field<Text>(levels.Single(x => x.Data.level == 2), "_requarementsText").text);
			// Only the player's own level shows the icon. With payments at 0 none does.
			Assert.All(levels, x => Assert.Equal(x.Data.level == current, field<GameObject>(x, "_paymentActiveIcon").activeSelf));
			closeWindows();
		}
	}

	/// <summary>The offers, each from a start of its own: the current offer, a pack offer (turned down on its last chance), a power-up offer</summary>
	public class CurrentOfferTests
	{
		// an offer's hero portrait as the real prefabs have it: it shows the hero's experience bar, and its upgrade overlay has its parts
		private static void portraitAsInPrefab(HeroPortraitExtension portrait)
		{
			// The private field is set by reflection, and children are added to the loaded overlay
			// prefab. Each call adds another set of the three.
			typeof(HeroPortraitExtension).GetField("showExperience", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(portrait, true);
			foreach (string part in new[] {"GlowOverlay", "EnhanceStar", "UpgradeArrow"})
				new GameObject(part).transform.SetParent(Resources.Load<GameObject>("GUI/Widgets/HeroPortraitUpgradeReplace").transform, false);
		}

		[Fact]
		public void the_current_offer_opens_by_itself_once_the_game_has_started_and_seen_once_does_not_come_back()
		{
			// A start of its own, since once seen the offer does not open again in that start.
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// the offers' waiter starts once the platform store's products are in and the game has started
				OfferWindow offer = shownOffer<OfferWindow>(start);
				Assert.Equal("offer/starter_pack/title", field<TMPro.TextMeshProUGUI>(offer, "_title").text);
				// a real-money offer: the platform store stand-in prices nothing, so it cannot be bought
				Assert.True(offer.isLocked);
				offer.close(true, false);

				// Gives the offer time to come back if it would.
				start.runUntil(() => false, 2);
				Assert.Null(gui.currentWindow);
			}
		}

		// (a pack started later than the world's starter offer: the later one is the current one)
		private const string HeroesPack = "{\"player\": {\"offers\": {\"current\": {\"heroes_pack\": {\"id\": \"heroes_pack\", \"started_at\": 1764547400, " +
			"\"options\": {\"one\": {\"product_id\": \"pack.one\", \"rewards\": {\"level_up\": {\"gunner\": 30}}}, " +
			"\"two\": {\"product_id\": \"pack.two\", \"rewards\": {\"level_up\": {\"captain\": 500}}}}, " +
			"\"client\": {\"title_loc\": \"offer/heroes_pack/title\", \"options\": {\"one\": {\"discount_rate\": 20}, \"two\": {\"discount_rate\": 40}}}}}}}}";

		// the offer window of that type once it is shown by itself, the windows that come before it closed
		private static T shownOffer<T>(ServerStart start) where T : OfferWindow
		{
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			T offer = null;
			Assert.True(start.runUntil(() =>
			{
				offer = gui.currentWindow as T;
				// Every other window that comes first is closed, each try, until the offer is
				// current and shown.
				if (offer == null && gui.currentWindow != null)
					gui.currentWindow.close(true, false);
				return offer != null && offer.isShowed;
			}));
			return offer;
		}

		// the pack's window from the start, with the camera's image effects of the real scene (they blur the heroes' pictures), the
		// pack item's offsets of the heroes' pictures and its portrait, as the real prefab holds them
		private static OfferPackWindow shownPack(ServerStart start)
		{
			// The real scene's camera, named "Main Camera", with its image effects.
			new GameObject("Main Camera").AddComponent<ImageEffects>();
			OfferPackItem prefab = field<OfferPackItem>(Resources.Load<OfferPackWindow>("GUI/Dialogs/OfferPackWindow"), "_packItemPrefab");
			// Added to the loaded prefab, so each call adds the two offsets again.
			prefab._heroOffsets.AddRange(new[] {"gunner", "captain"}.Select(hero => new OfferPackItem.HeroOffset {heroId = hero}));
			portraitAsInPrefab(field<HeroPortraitExtension>(prefab, "_heroPortrait"));
			// The prefab is set up before the region opens, since the offer opens by itself at the
			// first idle moment.
			Assert.True(start.toFirstRegion());
			return shownOffer<OfferPackWindow>(start);
		}

		[Fact]
		public void a_pack_offer_opens_by_itself_with_an_item_for_each_option_bought_with_real_money_only()
		{
			using (ServerStart start = ServerStart.withWorldParts(HeroesPack))
			{
				OfferPackWindow offer = shownPack(start);

				// the options come sorted by their discount, the biggest first
				OfferPackItem[] items = offer.GetComponentsInChildren<OfferPackItem>(true).Where(x => x != field<OfferPackItem>(offer, "_packItemPrefab")).ToArray();
				// Option two (40%, +500) before option one (20%, +30).
				Assert.Equal(new[] {"+500", "+30"}, items.Select(x => field<Text>(x, "_expText").text));

				// an option's buy button goes to the platform's store, that answers unpaid: the option stays to buy
				List<string> errors = new List<string>();
				start.ioc.getClass<IStoreBinding>().onPurchaseError += (transaction, product, error) => errors.Add(product + ": " + error);
				// items[0] is option two, so its product is pack.two.
				field<PayElement>(items[0], "_buyButton").button.onClick.Invoke();
				Assert.True(start.runUntil(() => errors.Count > 0));
				Assert.Equal(new[] {"pack.two: cancelled"}, errors);
				Assert.True(offer.isShowed);
				// The active layout stays on: the option was not bought.
				Assert.True(field<GameObject>(items[0], "_activeLayout").activeSelf);
			}
		}

		// a pack on its last chance shows its deny-forever button (its prefab calls onDenyForeverClicked): the pack is turned down for good
		[Fact]
		public void a_pack_offer_on_its_last_chance_is_turned_down_for_good()
		{
			// The second part is laid over the first and only adds the last-chance flag.
			using (ServerStart start = ServerStart.withWorldParts(HeroesPack, "{\"player\": {\"offers\": {\"current\": {\"heroes_pack\": {\"is_last_chance\": 1}}}}}"))
			{
				OfferPackWindow offer = shownPack(start);
				Assert.True(field<Button>(offer, "_denyForeverButton").gameObject.activeSelf);
				start.runUntil(() => false, 1); // a close within half a second of the opening is ignored (GUIDialog._safeTimer)

				offer.onDenyForeverClicked();
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				Assert.True(start.runUntil(() => !offer.isShowed));
				// Turned down for good: the pack leaves the current offers.
				Assert.False(player.state.offers.current.ContainsKey("heroes_pack"));
			}
		}

		// a power-up offer for each hero: the one of the booster's first hero comes
		[Fact]
		public void a_chest_that_drops_cards_of_a_hero_with_a_power_up_offer_shows_that_offer_after_the_cards()
		{
			// The doubled braces are literal braces in string.Format. This makes one offer,
			// up_<hero>, for each of the four heroes.
			string offers = string.Join(", ", new[] {"captain", "gunner", "navigator", "spanish_soldier"}.Select(hero => string.Format(
				"\"up_{0}\": {{\"id\": \"up_{0}\", \"product_id\": \"up.{0}\", \"rewards\": {{\"level_up\": {{\"{0}\": 40}}}}, \"client\": {{\"title_loc\": \"offer/up\"}}}}", hero)));
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"offers\": {\"power_up\": {" + offers + "}}}}"))
			{
				portraitAsInPrefab(field<HeroPortraitExtension>(Resources.Load<OfferPowerUpWindow>("GUI/Dialogs/OfferPowerUpWindow"), "_heroPortrait"));
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// Each hero's cards before the chest, to find the hero the chest gave cards to.
				Dictionary<string, int> cards = start.ioc.getClass<IPlayerState>().state.heroes.by_id.ToDictionary(x => x.Key, x => x.Value.exp);
				StoreScreenModel model = global::Core.IoCHelper.instantiate<StoreScreenModel>();
				// The purchase is made inside the callback, once the items are in.
				model.getStoreItems(ProductCategory.heroes, items => model.purchase(items.First(x => x.id == "wooden_chest"), null, null));

				// the booster screen's continue button, clicked through the chest and its cards (the start's windows closed)
				OfferPowerUpWindow offer = null;
				Assert.True(start.runUntil(() =>
				{
					// The power-up offer is the only window left open. The continue button is
					// clicked only once it shows.
					if (gui.currentWindow != null && !(gui.currentWindow is OfferPowerUpWindow))
						gui.currentWindow.close(true, false);
					BoosterScreen screen = Object.FindObjectOfType<BoosterScreen>();
					if (screen != null && screen.continueButtonVisible)
						field<Button>(screen, "_continueButton").onClick.Invoke();
					return (offer = gui.currentWindow as OfferPowerUpWindow) != null && offer.isShowed;
				}));
				// the offer of a hero whose cards the chest gave
				string hero = field<HeroPortraitExtension>(offer, "_heroPortrait").Data.id;
				// The offer's hero is one whose cards went up with this chest.
				Assert.True(start.ioc.getClass<IPlayerState>().state.heroes.by_id[hero].exp > cards[hero]);
				// a real-money offer: the platform store stand-in prices nothing, so it cannot be bought
				Assert.True(offer.isLocked);
			}
		}

		// a chest offer as the server puts it in offers.chest. The region screen's watcher shows it when offers.chest changes
		// (OfferModel's state handler): the stand-in knows no rule that gives one during play, so the handler is called as the
		// client calls it on that change; the window comes by itself once the region screen is idle
		[Fact]
		public void a_chest_offer_that_comes_opens_its_window_on_the_idle_region_screen_sold_for_real_money_only()
		{
			const string chest = "{\"player\": {\"offers\": {\"chest\": {\"chests_deal\": {\"id\": \"chests_deal\", \"product_id\": \"chests.deal\", " +
				"\"started_at\": 1764547400, \"rewards\": {\"inventory\": {\"wooden_chest\": 3}}, \"client\": {\"title_loc\": \"offer/chests_deal/title\", \"discount_rate\": 30}}}}}}";
			using (ServerStart start = ServerStart.withWorldParts(chest))
			{
				Assert.True(start.toFirstRegion());
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				((Game.Offers.OfferModel) start.ioc.getClass<Game.Offers.IOfferModel>()).chestOffersUpdate(new Dictionary<string, object>());
				OfferChestWindow offer = shownOffer<OfferChestWindow>(start);
				Assert.Equal("offer/chests_deal/title", field<TMPro.TextMeshProUGUI>(offer, "_title").text);
				// a real-money offer: the platform store stand-in prices nothing, so it cannot be bought, and nothing is given
				Assert.True(offer.isLocked);
				offer.close(true, false);
				start.runUntil(() => false, 2);
				Assert.False(gui.currentWindow is OfferChestWindow);
				int left;
				// Not bought, so none of the offer's three chests is given.
				start.ioc.getClass<IPlayerState>().state.inventory.by_type["booster"].TryGetValue("wooden_chest", out left);
				Assert.Equal(0, left);
			}
		}
	}
}
