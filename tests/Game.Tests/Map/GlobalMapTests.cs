/*
 * GlobalMapTests share a RegionMapFixture whose state carries over between tests, so the
 * constructor closes any leftover windows and brings up GlobalMapScreen, opening it only when it
 * is not already current, then waits until it is ready. The tests then tap map objects or call the
 * region services, and wait on the GUI manager's current screen and window. OpenedRegionTests
 * builds its own ServerStart from world parts that open region_2, and the using block disposes of
 * it.
 */
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Map
{
	/// <summary>The global map (the stats panel's way back from a region) with the regions on it</summary>
	public class GlobalMapTests : IClassFixture<RegionMapFixture>
	{
		private readonly RegionMapFixture _map;

		public GlobalMapTests(RegionMapFixture map)
		{
			_map = map;
			// Windows left open by an earlier test would otherwise be reported as the current
			// window.
			_map.closeWindows();
			IGUIManager gui = _map.get<IGUIManager>();
			if (gui.currentScreen.name != "GlobalMapScreen")
				gui.openScreen("GlobalMapScreen", string.Empty, false);
			Assert.True(_map.start.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == "GlobalMapScreen" && gui.currentScreen.isReady));
		}

		[Fact]
		public void the_global_map_shows_the_regions_and_the_weekly_with_their_labels()
		{
			Assert.IsType<GlobalMapScreen>(_map.get<IGUIManager>().currentScreen);
			Assert.Equal(new[] { "region_1", "region_2" }, RegionMapTests.labels<Game.MapObjects.Labels.Region>());
			Assert.Equal(new[] { "weekly" }, RegionMapTests.labels<Game.MapObjects.Labels.Weekly>());
		}

		[Fact]
		public void tapping_the_open_region_shows_its_progress_and_enters_it()
		{
			IGUIScreen before = _map.get<IGUIManager>().currentScreen;
			// tap returns true only when the tap is accepted.
			Assert.True(_map.tap("region_1"));

			RegionInfoWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<RegionInfoWindow>()) != null, 5));
			Assert.Equal("1/4", field<UnityEngine.UI.Text>(window, "_mainQuests").text);
			// one daily chest a region at most (chest_settings.json): the other waits, and counts as taken
			Assert.Equal("1/2", field<UnityEngine.UI.Text>(window, "_chests").text);
			// The info window's OK button is what enters the region.
			field<UnityEngine.UI.Button>(window, "_okButton").onClick.Invoke();

			IGUIManager gui = _map.get<IGUIManager>();
			// ReferenceEquals makes sure a new screen was loaded rather than a stale one still
			// being reported under another name.
			Assert.True(_map.start.runUntil(() => gui.currentScreen != null && !ReferenceEquals(gui.currentScreen, before) && gui.currentScreen.name == "sc_region_1" && !(gui.currentWindow is RegionInfoWindow)));
		}

		[Fact]
		public void the_transporter_to_the_weekly_taps_it_on_the_global_map()
		{
			_map.get<Game.Mission.IRegionTransporter>().transportToWeekly();

			// at the global map's idle moment: the windows that come before it closed
			Game.Mission.IRegionObjectsInteractor interactor = _map.get<Game.Mission.IRegionObjectsInteractor>();
			// Waits, closing windows as they appear, until the interactor is on the weekly map
			// object; the last windows are then closed so that later tests start clean.
			Assert.True(_map.runUntilClosingWindows(() => interactor.currentInteraction is Game.MapObjects.Data.MapObjectWeekly));
			_map.closeWindows();
		}
	}

	/// <summary>A region that the world has opened beside the first (its own world part)</summary>
	public class OpenedRegionTests
	{
		[Fact]
		public void a_region_the_world_opened_is_entered_from_its_info_window()
		{
			// region_2 opened, its open action's mission (sc_region_2) started
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"regions\": {\"opened\": {\"region_2\": {\"id\": \"region_2\"}}}, " +
				"\"missions\": {\"active\": {\"sc_region_2\": {\"id\": \"sc_region_2\", \"level\": 5, \"active_episodes\": [], \"finished_episodes\": [], \"episodes\": {}}}}}}"))
			{
				// The region is reached with these world parts, so region_2 is already open and
				// its mission active.
				Assert.True(start.toFirstRegion());
				start.closeWindows();
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// A region model for the first region is made only to look up the region_2 map
				// object, which is then interacted with directly instead of being tapped.
				Game.Mission.IRegionModel model = start.ioc.getClass<ISmartFactory<Game.Mission.IRegionModel>>().create() as Game.Mission.IRegionModel;
				model.init(ServerStart.FirstRegion);
				Assert.True(start.ioc.getClass<Game.Mission.IRegionObjectsInteractor>().sceneObjectInteract(model.getObject("region_2"), new Data.Position4D(0f, 0f, 0f)));

				RegionInfoWindow window = null;
				Assert.True(start.runUntil(() => (window = gui.currentWindow as RegionInfoWindow) != null, 5));
				field<UnityEngine.UI.Button>(window, "_okButton").onClick.Invoke();

				// Entering moves to sc_region_2's screen, and the game mode watcher reports that
				// as the current environment region.
				Assert.True(start.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == "sc_region_2" && gui.currentScreen.isReady));
				Assert.Equal("sc_region_2", start.ioc.getClass<IGameModeWatcher>().environmentRegion);
			}
		}
	}
}
