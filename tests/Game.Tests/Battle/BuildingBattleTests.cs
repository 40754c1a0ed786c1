using Data.GameObjects;
using Game.Battle;
using Game.PvP.Building;
using Game.Tests.Map;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.PVPBuilding;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Battle
{
	/// <summary>The battle for another player's PvP building (site), as its window's attack starts it (GUIBuildingMediator)</summary>
	public class BuildingBattleTests : IClassFixture<RegionMapFixture>
	{
		private const string Fort = "fort_region_1";
		private readonly RegionMapFixture _map;

		public BuildingBattleTests(RegionMapFixture map)
		{
			_map = map;
			// The map fixture is shared, so windows left open by an earlier test are closed first.
			_map.closeWindows();
			BattleFightTests.shotsWithHeroPlaces();
		}

		private PvPBuildingData building(string id)
		{
			return _map.get<IPlayerState>().state.pvp_buildings.by_id[id].building_data;
		}

		[Fact]
		public void a_won_auto_battle_for_another_players_building_takes_it_over()
		{
			IGUIManager gui = _map.get<IGUIManager>();
			// 2002 is the other player who holds the fort at the start.
			Assert.Equal(2002, building(Fort).owner.id);

			// the building's tap opens its window, its attack (PvPBuildingPresenter.onAttackHandler) previews it and starts the battle
			Assert.True(_map.tap(Fort));
			PVPBuildingWindow window = null;
			Assert.True(_map.start.runUntil(() => (window = _map.window<PVPBuildingWindow>()) != null, 5));
			Button fight = field<Button>(window, "_buttonFight");
			// The fight button only shows on a building that belongs to someone else.
			Assert.True(fight.gameObject.activeSelf);
			fight.onClick.Invoke();
			Assert.True(_map.start.runUntil(() => gui.currentWindow is BattlePrepareWindow, 10));

			// the prepare window's auto battle, fought by the controller on the building's arena (a stronger enemy than an encounter's: a longer fight)
			foreach (string id in _map.get<IPlayerState>().state.heroes.team)
				BattleFightTests.withBones(_map.get<IPlayerState>().state.heroes.by_id[id].goHero);
			foreach (GOHero enemy in building(Fort).troops.toGOHeroes())
				BattleFightTests.withBones(enemy);
			field<Button>(gui.currentWindow, "_autoBattleButton").onClick.Invoke();
			// The wait is longer than an encounter's because the fort's troops last longer.
			Assert.True(_map.start.runUntil(() => gui.currentWindow is BattleEndWindow, 240));

			// the result sent: the building is the player's, held by his team, its reward 600 s (skip_time) nearer
			Assert.Equal(1001, building(Fort).owner.id);
			// The fort is held by the team's heroes, in the team's order.
			Assert.Equal(_map.get<IPlayerState>().state.heroes.team, building(Fort).troops.ConvertAll(x => x.id));
			Assert.Equal(1200, building(Fort).time_left_until_reward);

			// back on the map, its window shows it as the player's: no attack on one's own building
			_map.closeWindows();
			Assert.True(_map.start.runUntil(() => gui.currentScreen is RegionScreen, 10));
			Assert.True(_map.tap(Fort));
			Assert.True(_map.start.runUntil(() => (window = _map.window<PVPBuildingWindow>()) != null, 5));
			Assert.False(field<Button>(window, "_buttonFight").gameObject.activeSelf);
		}
	}
}
