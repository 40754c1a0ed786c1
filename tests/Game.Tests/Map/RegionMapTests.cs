/*
 * Checks the first region as the game builds it from the scene objects the RegionMapFixture
 * creates. It covers the labels made for each object kind, the daily-chest pool, and the states
 * the region model takes from the player's missions. It also covers what a tap on each kind of
 * object opens, and where IRegionTransporter flies. Most tests tap through the fixture, then step
 * frames with runUntil until a window or a state change appears, reading private window fields
 * through Fields.field. Tests may run in any order and share one fixture, so each assertion avoids
 * state that another test changes.
 */
using System;
using System.Linq;
using Core;
using Data.GameObjects;
using Game.MapObjects.Data;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Map
{
	public class RegionMapTests : IClassFixture<RegionMapFixture>
	{
		private readonly RegionMapFixture _map;

		public RegionMapTests(RegionMapFixture map)
		{
			_map = map;
			// xUnit builds a new instance of the class for each test, so this runs before every
			// test and closes windows left open by the previous one.
			_map.closeWindows();
		}

		private GOPlayer player { get { return _map.get<IPlayerState>().state; } }

		// the labels made for the scene's objects (the presenter's label prefabs aside)
		internal static string[] labels<T>() where T : Game.MapObjects.Labels.Label
		{
			// FindObjectsOfType returns only active objects. Names ending in Prefab are dropped,
			// and Distinct and OrderBy make the result comparable with a sorted array, however
			// many labels share a name and whatever order Unity returns them in.
			return UnityEngine.Object.FindObjectsOfType<T>().Select(x => x.name).Where(x => !x.EndsWith("Prefab")).Distinct().OrderBy(x => x).ToArray();
		}

		[Fact]
		public void the_region_screen_shows_each_scene_object_with_the_label_of_its_kind()
		{
			// Equal rather than Contains, so no encounter label may exist beyond these three.
			Assert.Equal(new[] { "tortuga_1", "tortuga_2", "tortuga_3" }, labels<Game.MapObjects.Labels.Encounter>());
			// Contains, because the daily chests made from the pool get Chest labels too.
			Assert.Contains("chest_1", labels<Game.MapObjects.Labels.Chest>());
			Assert.Equal(new[] { "ship_1" }, labels<Game.MapObjects.Labels.Ship>());
			Assert.Equal(new[] { "region_1", "region_2" }, labels<Game.MapObjects.Labels.Region>());
			Assert.Equal(new[] { "tavern_region_1" }, labels<Game.MapObjects.Labels.PvPBuilding>());
		}

		[Fact]
		public void the_regions_pool_holds_as_many_daily_chests_as_the_chest_settings_allow_with_their_labels()
		{
			// one daily chest a region at most (chest_settings.json): the second waits
			Transform pool = GameObject.Find(RegionMapFixture.DailyChests).transform;
			// Distinct folds several SceneObject components of one chest into a single name; only
			// daily_chest_1 must exist, although the pool has two points.
			Assert.Equal(new[] { "daily_chest_1" }, pool.GetComponentsInChildren<SceneObject>().Select(chest => chest.name).Distinct());
			// Each chest is placed under one of the pool's points, so its grandparent must be the
			// pool itself.
			Assert.All(pool.GetComponentsInChildren<SceneObject>(), chest => Assert.Equal(pool, chest.transform.parent.parent));
			Assert.Contains("daily_chest_1", labels<Game.MapObjects.Labels.Chest>());
			Assert.DoesNotContain("daily_chest_2", labels<Game.MapObjects.Labels.Chest>());
		}

		[Fact]
		public void the_regions_objects_take_their_states_from_the_players_missions()
		{
			Assert.Equal(MapObjectEncounter.State.Active, ((MapObjectEncounter) _map.mapObject("tortuga_1")).state);
			Assert.Equal(MapObjectEncounter.State.Locked, ((MapObjectEncounter) _map.mapObject("tortuga_3")).state);
			// No test taps chest_2, so Active holds here in any test order; chest_1 would read
			// Finished once the chest test has run.
			Assert.Equal(MapObjectChest.State.Active, ((MapObjectChest) _map.mapObject("chest_2")).state);
			// The patrol ship hangs off the patrol mission of the region, not off the region
			// mission itself.
			Assert.Equal("patrol@sc_region_1", _map.mapObject("ship_1").parentId);
			MapObjectRegion region = (MapObjectRegion) _map.mapObject("region_1");
			Assert.Equal(MapObjectRegion.State.HasMainQuest, region.state);
			// The region object's id is the mission id sc_region_1, while its scene object is
			// named region_1.
			Assert.Equal("sc_region_1", region.id);
			Assert.Equal(MapObjectRegion.State.Locked, ((MapObjectRegion) _map.mapObject("region_2")).state);
		}

		[Fact]
		public void tapping_a_chest_opens_it_on_the_server_and_gives_its_gold()
		{
			long gold = player.wealth.gold;

			Assert.True(_map.tap("chest_1"));

			// chest_1 must add exactly 150 gold to the amount read before the tap.
			Assert.True(_map.start.runUntil(() => player.wealth.gold == gold + 150));
			Assert.Equal(MapObjectChest.State.Finished, ((MapObjectChest) _map.mapObject("chest_1")).state);
			// The opened chest counts as a finished episode of the treasure mission rather than as
			// a mission of its own.
			Assert.Contains("chest_1", player.missions.active["treasure@sc_region_1"].finished_episodes);
		}

		[Fact]
		public void tapping_a_ship_asks_for_its_battle()
		{
			Assert.True(_map.tap("ship_1"));

			// No window is waited for; the interactor records the ship as its current interaction
			// as soon as the tap returns.
			Assert.Equal("ship_1", _map.get<IRegionObjectsInteractor>().currentInteraction.id);
		}

		[Fact]
		public void tapping_the_weekly_shows_it_locked_while_no_weekly_day_is_on()
		{
			Assert.True(_map.tap("weekly"));

			WeeklyWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<WeeklyWindow>()) != null, 5));
			Assert.True(window.locker.locked);
		}

		[Fact]
		public void tapping_a_locked_encounter_shows_its_window_locked_without_a_fight()
		{
			Assert.True(_map.tap("tortuga_3"));

			EncounterWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<EncounterWindow>()) != null, 5));
			Assert.True(window.locker.locked);
			// A locked encounter hides its fight button, and tapping it must not start its mission
			// on the server.
			Assert.False(field<UnityEngine.UI.Button>(window, "fightButton").gameObject.activeSelf);
			// The name field must hold exactly this key string.
			Assert.Equal("dialog/encounter/tortuga_3/name", field<TMPro.TextMeshProUGUI>(window, "_missionName").text);
			Assert.False(player.missions.active.ContainsKey("tortuga_3"));
		}

		[Fact]
		public void tapping_a_locked_region_shows_it_with_no_way_in()
		{
			Assert.True(_map.tap("region_2"));

			RegionInfoWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<RegionInfoWindow>()) != null, 5));
			// "No way in" is an OK button that is shown but not interactable.
			Assert.False(field<UnityEngine.UI.Button>(window, "_okButton").interactable);
		}

		[Fact]
		public void tapping_the_players_pvp_building_shows_its_window_open()
		{
			Assert.True(_map.tap("tavern_region_1"));

			GameGUI.Windows.PVPBuilding.PVPBuildingWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<GameGUI.Windows.PVPBuilding.PVPBuildingWindow>()) != null, 5));
			Assert.Equal("tavern_region_1", field<string>(window, "_buildingId"));
			// lockedNotNull must be false, so the building's window opens unlocked.
			Assert.False(GameGUI.Other.LazyLockableContainerExtension.lockedNotNull(window.locker));
		}

		[Fact]
		public void the_regions_boss_is_open_while_its_clan_has_not_started_the_event()
		{
			MapObjectBoss boss = (MapObjectBoss) _map.mapObject("clan_boss_kraken");

			Assert.Equal(MapObjectBoss.State.Open, boss.state);
			Assert.Equal("clan_boss_kraken", boss.eventId);
		}

		[Fact]
		public void tapping_the_regions_boss_shows_its_clan_event_window()
		{
			Assert.True(_map.tap("clan_boss_kraken"));

			Assert.True(_map.start.runUntil(() => _map.window<BossWindow>() != null, 5));
		}

		[Fact]
		public void tapping_a_pvp_ship_previews_the_battle_with_its_owners_team()
		{
			MapObjectPvPShip ship = (MapObjectPvPShip) _map.mapObject("pvp_ship_region_1_2001");
			// The PvP ship is in Default state before the tap, not Active as the mission ship is.
			Assert.Equal(MapObjectShip.State.Default, ship.state);

			Assert.True(_map.tap("pvp_ship_region_1_2001"));

			BattleWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<BattleWindow>()) != null, 5));
			Assert.True(field<UnityEngine.UI.Button>(window, "_fightButton").gameObject.activeSelf);
		}

		[Fact]
		public void the_transporter_flies_to_the_main_encounter_of_the_last_open_region_and_taps_it()
		{
			Assert.True(_map.get<IRegionTransporter>().transportToMainEncounter());

			// runUntilClosingWindows closes any window that opens during the flight, because
			// windows block the map's idle moment. The tap the transporter makes then shows up as
			// tortuga_1 in currentInteraction.
			Assert.True(_map.runUntilClosingWindows(() => _map.get<IRegionObjectsInteractor>().currentInteraction != null && _map.get<IRegionObjectsInteractor>().currentInteraction.id == "tortuga_1"));
			Assert.True(_map.start.runUntil(() => _map.window<EncounterWindow>() != null, 10));
		}

		[Fact]
		public void the_transporter_flies_to_a_pvp_ship_of_an_open_region_and_taps_it()
		{
			Assert.True(_map.get<IRegionTransporter>().transportToPvpShip());

			Assert.True(_map.runUntilClosingWindows(() => _map.get<IRegionObjectsInteractor>().currentInteraction != null && _map.get<IRegionObjectsInteractor>().currentInteraction.id == "pvp_ship_region_1_2001"));
		}

		[Fact]
		public void the_transporter_flies_to_the_boss_and_the_pvp_building_of_their_region_and_taps_them()
		{
			IRegionObjectsInteractor interactor = _map.get<IRegionObjectsInteractor>();
			Assert.True(_map.get<IRegionTransporter>().transportToBoss("clan_boss_kraken", "region_1"));
			// The boss is matched by its event id, not its object id, through a type pattern on
			// currentInteraction.
			Assert.True(_map.runUntilClosingWindows(() => interactor.currentInteraction is MapObjectBoss boss && boss.eventId == "clan_boss_kraken"));
			// Closing the boss window before the next flight keeps it from blocking the tap on the
			// PvP building.
			_map.closeWindows();

			Assert.True(_map.get<IRegionTransporter>().transportToPvpBuilding("tavern_region_1"));
			Assert.True(_map.runUntilClosingWindows(() => interactor.currentInteraction != null && interactor.currentInteraction.id == "tavern_region_1"));
			_map.closeWindows();

			// fort_region_9 is not among the scene objects, so the transporter has nothing to fly
			// to and returns false.
			Assert.False(_map.get<IRegionTransporter>().transportToPvpBuilding("fort_region_9"));
		}

		[Fact]
		public void the_transporter_has_no_side_encounter_to_fly_to_when_the_map_holds_none()
		{
			// Returns false because none of the fixture's scene objects is a side encounter.
			Assert.False(_map.get<IRegionTransporter>().transportToExtraEncounter());
		}
	}
}
