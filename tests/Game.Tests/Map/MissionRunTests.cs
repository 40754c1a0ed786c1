/*
 * Drives mission and episode actions through the game's models, then steps frames with runUntil
 * until the player's missions or gold show the server's answer. Each action is a tap through the
 * fixture, or a missionAction, missionFinish or missionCancel call on a mission model. The
 * region's objects are then checked through a newly built region model. xUnit creates one
 * RegionMapFixture for the whole class, so the four tests share one player and whatever state an
 * earlier test left behind.
 */
using Data.GameObjects;
using Game.MapObjects.Data;
using Game.Mission;
using GameGUI.ListView;
using GameGUI.Windows;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Map
{
	/// <summary>Missions and episodes run against the server stand-in: the player's state and the region's objects follow</summary>
	public class MissionRunTests : IClassFixture<RegionMapFixture>
	{
		private readonly RegionMapFixture _map;

		public MissionRunTests(RegionMapFixture map)
		{
			_map = map;
		}

		/// <summary>
		/// Read through IPlayerState on each access rather than kept in a field, so every assertion
		/// sees the state as it is at that moment.
		/// </summary>
		private GOPlayer player { get { return _map.get<IPlayerState>().state; } }

		[Fact]
		public void tapping_an_open_encounter_starts_its_mission_on_the_server_and_previews_its_battle()
		{
			Assert.True(_map.tap("tortuga_2"));

			// The tap returns before the server answers, so the mission only shows up after
			// runUntil has stepped enough frames.
			Assert.True(_map.start.runUntil(() => player.missions.active.ContainsKey("tortuga_2")));
			Assert.Equal(new[] { "harbour_fight" }, player.missions.active["tortuga_2"].active_episodes);
			// The region mission sc_region_1 lists its encounters among its active episodes, so
			// tortuga_2 is both a mission of its own and an episode of the region.
			Assert.Contains("tortuga_2", player.missions.active["sc_region_1"].active_episodes);

			// the episode's enemy, from the template's troop, in the battle's preview window
			EncounterWindow window = null;
			// window is assigned inside the condition so the lookup that succeeded is kept for the
			// assertions below.
			Assert.True(_map.start.runUntil(() => (window = _map.window<EncounterWindow>()) != null, 5));
			Assert.True(field<Button>(window, "fightButton").gameObject.activeSelf);
			// The enemies list's view model is cast to read its current items; exactly one enemy
			// must be listed, and it must be gunner.
			Assert.Equal("gunner", Assert.Single(((ItemsListViewModel<GOHero>) field<ItemsListView>(window, "enemiesList").viewModel).current).HeroName);
		}

		[Fact]
		public void running_an_encounter_to_its_end_opens_the_next_one_in_the_region()
		{
			IMissionModel encounter = _map.get<IGameModel>().getMissionModel("tortuga_1");
			// Gold is captured first so the reward is checked as a difference, for example 1000
			// before the win must become 1200.
			long gold = player.wealth.gold;

			encounter.missionAction("tavern_brawl", "win");
			Assert.True(_map.start.runUntil(() => player.wealth.gold == gold + 200));
			Assert.Contains("tavern_brawl", player.missions.active["tortuga_1"].finished_episodes);

			encounter.missionFinish();
			Assert.True(_map.start.runUntil(() => !player.missions.active.ContainsKey("tortuga_1")));
			Assert.Contains("tortuga_2", player.missions.active["sc_region_1"].active_episodes);
			// Finishing tortuga_1 is checked through the next encounter, which a newly built
			// region model must report as Active.
			Assert.Equal(MapObjectEncounter.State.Active, ((MapObjectEncounter) _map.mapObject("tortuga_3")).state);
		}

		[Fact]
		public void cancelling_the_patrol_takes_its_ship_off_the_map_without_counting_it_finished()
		{
			Assert.Equal(MapObjectShip.State.Active, ((MapObjectShip) _map.mapObject("ship_1")).state);

			_map.get<IGameModel>().getMissionModel("patrol@sc_region_1").missionCancel();

			Assert.True(_map.start.runUntil(() => !player.missions.active.ContainsKey("patrol@sc_region_1")));
			Assert.Equal(MapObjectShip.State.Locked, ((MapObjectShip) _map.mapObject("ship_1")).state);
			// A cancel removes the mission from the active ones but must not add it to the
			// finished ones.
			Assert.False(player.missions.finished.ContainsKey("patrol@sc_region_1"));
		}

		[Fact]
		public void a_mission_with_episodes_left_is_not_finished()
		{
			_map.get<IGameModel>().getMissionModel("treasure@sc_region_1").missionFinish();

			// A condition that never holds makes runUntil just step frames up to its limit, giving
			// the server time to answer; its false result is not checked.
			_map.start.runUntil(() => false, 2);
			Assert.True(player.missions.active.ContainsKey("treasure@sc_region_1"));
			Assert.False(player.missions.finished.ContainsKey("treasure@sc_region_1"));
		}
	}
}
