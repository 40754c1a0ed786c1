using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Data.GameObjects;
using GameGUI;
using GameGUI.Carousel;
using GameGUI.Widgets;
using GameGUI.Windows.Gear;
using GameGUI.Windows.HeroCollection;
using GameGUI.Windows.HeroInfo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Heroes
{
	/// <summary>The hero info screen, opened as the collection opens it: a portrait's tap, then "info" of its context menu.</summary>
	public class HeroInfoTests : IClassFixture<HeroesStart>
	{
		private readonly HeroesStart _game;

		// The named children that the screen's widgets look up (blank placeholders have none), as the real prefabs hold them:
		// the upgrade overlay's parts, the info window's layouts' slots "1".."4", the captain's model its weapon and chest bones.
		public HeroInfoTests(HeroesStart game)
		{
			_game = game;
			// xUnit builds this class anew for each test, so these children are added to the
			// loaded prefab assets again before every test; instances made afterwards carry all of
			// them.
			foreach (string part in new[] { "GlowOverlay", "EnhanceStar", "UpgradeArrow" })
				new GameObject(part).transform.SetParent(Resources.Load<GameObject>("GUI/Widgets/HeroPortraitUpgradeReplace").transform, false);
			HeroInfoWindow info = Resources.Load<HeroInfoWindow>("GUI/Dialogs/HeroInfoWindow");
			foreach (string layout in new[] { "_gearLayout", "_gemsLayout", "_booksLayout" })
				for (int slot = 1; slot <= 4; slot++)
					new GameObject(slot.ToString()).transform.SetParent(Utilities.Fields.field<Transform>(info, layout), false);
			// The rig's path repeats the model name, so a model "x" loads "Heroes/x/x".
			string model = game.player.state.heroes.by_id["captain"].goHero.ModelName;
			GameObject rig = Resources.Load<GameObject>(string.Format("Heroes/{0}/{0}", model));
			foreach (string bone in new[] { "r_weapon", "l_weapon", "spine_1" })
				new GameObject(bone).transform.SetParent(rig.transform, false);
		}

		// the captain's info, opened as the collection opens it: its portrait tapped, then "info" of the portrait's context menu
		private HeroInfoWindow captainsInfo()
		{
			IGUIManager gui = _game.start.ioc.getClass<IGUIManager>();
			// The fixture is shared by the class's tests, so a screen left open by an earlier test
			// is used as it is.
			if (gui.currentWindow is HeroInfoWindow open)
				return open;
			IoCUtility.instantiateWithDependencies<HeroCollectionPresenter>(TheGame.ioc);
			HeroCollectionWindow window = (HeroCollectionWindow) gui.currentWindow;
			// the collection's scroll content lays its portraits out in a grid, as the real prefab has it
			Utilities.Fields.field<CarouselVerticalScroller>(window, "_scrollRect").Content.gameObject.AddComponent<GridLayoutGroup>();
			HeroCollectionCarouselHeroPortrait item = null;
			// The collection fills its items over frames; runUntil returns whether the condition
			// came to hold within its time.
			Assert.True(_game.start.runUntil(() => (item = Utilities.Fields.field<List<HeroCollectionCarouselHeroPortrait>>(window, "_contentItems").FirstOrDefault(p => p.Data.id == "captain")) != null));

			item.heroPortraitBtn.OnPointerClick(new PointerEventData(null));
			item.heroPortraitBtn.checkClickEventImmediately();
			HeroPortraitContextMenu menu = window.GetComponentInChildren<HeroPortraitContextMenu>(true);
			Assert.True(menu.gameObject.activeSelf);
			_game.start.runUntil(() => false, 1); // the menu's items start
			Utilities.Fields.field<Button>(Utilities.Fields.field<ContextMenuItem>(menu, "_infoItem"), "btn").onClick.Invoke();

			HeroInfoScreen screen = null;
			Assert.True(_game.start.runUntil(() => (screen = UnityEngine.Object.FindObjectOfType<HeroInfoScreen>()) != null));
			// the screen's scene as the real one holds it: a skybox the camera sways
			new GameObject("Skybox");
			HeroInfoWindow info = null;
			// The window becomes current before it is showed, so the stats are read only once
			// isShowed holds.
			Assert.True(_game.start.runUntil(() => (info = gui.currentWindow as HeroInfoWindow) != null && info.isShowed));
			return info;
		}

		private static string stat(HeroInfoWindow info, string name)
		{
			return Utilities.Fields.field<Dictionary<string, HeroStat>>(info, "_heroStats")[name].value.text;
		}

		/// <summary>
		/// The window's way of showing a value: rounded to a whole number first by
		/// Mathf.RoundToInt, which takes halves to the even number (12.5 gives 12, 13.5 gives 14).
		/// </summary>
		private static string shown(float value)
		{
			return GUIUtils.formatNumber(Mathf.RoundToInt(value));
		}

		[Fact]
		public void the_info_of_a_collection_portrait_shows_the_heroes_name_and_stats()
		{
			HeroInfoWindow info = captainsInfo();

			GOHero captain = _game.player.state.heroes.by_id["captain"].goHero;
			// The title holds the name's key as it is.
			Assert.Equal("hero/captain/name", Utilities.Fields.field<Text>(info, "_title").text);
			// (after an upgrade the values count up to the new ones)
			Assert.True(_game.start.runUntil(() => stat(info, HeroInfoWindow.DamageName) == shown(captain.BaseDamage) && stat(info, HeroInfoWindow.HealthName) == shown(captain.BaseMaxHealth)));
			Assert.Equal("captain", ((PlayerHero) Utilities.Fields.field<HeroPortrait>(UnityEngine.Object.FindObjectOfType<HeroInfoScreen>(), "_portrait").hero).id);
		}

		[Fact]
		public void the_info_windows_upgrade_button_upgrades_the_hero_and_shows_its_new_stats()
		{
			HeroInfoWindow info = captainsInfo();
			int level = _game.player.state.heroes.by_id["captain"].l;
			int gold = _game.player.state.wealth.gold;

			// The preview opens first; its pay element is what raises the level.
			Utilities.Fields.field<Button>(info, "_upgradePreviewButton").onClick.Invoke();
			Utilities.Fields.field<PayElement>(info, "_upgradePayElement").button.onClick.Invoke();

			Assert.True(_game.start.runUntil(() => _game.player.state.heroes.by_id["captain"].l == level + 1));
			// Read after the level has risen, so its stats are the upgraded ones.
			GOHero captain = _game.player.state.heroes.by_id["captain"].goHero;
			// This upgrade's price in the test's data is 600 gold.
			Assert.Equal(gold - 600, _game.player.state.wealth.gold);
			Assert.True(_game.start.runUntil(() => stat(info, HeroInfoWindow.DamageName) == shown(captain.BaseDamage) && stat(info, HeroInfoWindow.HealthName) == shown(captain.BaseMaxHealth)));
		}

		[Fact]
		public void a_gem_is_taken_off_the_heroes_slot_for_its_price_from_the_gear_window()
		{
			// the captain's ruby gem (+30 hp): taken off whole for 150 premium, destroyed for 50 gold
			HeroInfoWindow info = captainsInfo();
			IGUIManager gui = _game.start.ioc.getClass<IGUIManager>();
			float health = _game.player.state.heroes.by_id["captain"].goHero.BaseMaxHealth;
			int gold = _game.player.state.wealth.gold;
			// The first gem slot opens the gear window for that gem.
			Utilities.Fields.field<List<GearItem>>(info, "_gemsItems")[0].button.onClick.Invoke();
			GearWindow window = Assert.IsType<GearWindow>(gui.currentWindow);

			// more premium than the player has: the take-off's warning, the gem stays
			Utilities.Fields.field<PayElement>(window, "_takeOffButton").button.onClick.Invoke();
			Assert.Equal(GameGUI.Windows.SimpleWarningWindow.ResourceType.NoPremium, Assert.IsType<GameGUI.Windows.SimpleWarningWindow>(gui.currentWindow).ErrorType);
			// A condition that never holds makes runUntil run out its whole limit.
			_game.start.runUntil(() => false, 1);
			Assert.Equal(1, _game.player.state.heroes.by_id["captain"].gems[0].equipped);

			Utilities.Fields.field<PayElement>(window, "_destroyButton").button.onClick.Invoke();
			Assert.True(_game.start.runUntil(() => _game.player.state.heroes.by_id["captain"].gems[0].equipped == 0));
			Assert.Equal(gold - 50, _game.player.state.wealth.gold);
			// Compared to 3 decimal places, as the health is a float.
			Assert.Equal(health - 30, _game.player.state.heroes.by_id["captain"].goHero.BaseMaxHealth, 3);
			Assert.False(_game.player.state.inventory.by_type["gear"].ContainsKey("ruby_gem:1"));
		}
	}
}
