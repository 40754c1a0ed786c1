using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Mission;
using Game.Tests.PvP;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.TreasureHunt;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Events
{
	/// <summary>The start with the tortuga hunt running (its nested mission, tortuga_1, is active in the world)</summary>
	public sealed class HuntRunningStart : System.IDisposable
	{
		/// <summary>
		/// The world part makes the tortuga hunt already active when the start loads.
		/// </summary>
		public readonly ServerStart start = ServerStart.withWorldParts(
			@"{""player"": {""thunt"": {""active"": {""ident"": ""tortuga_hunt"", ""status"": ""active""}}}}");

		public HuntRunningStart()
		{
			Assert.True(start.toFirstRegion());
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>The treasure hunt from the region's button: the hunts of the event, a hunt picked, its log</summary>
	public class TreasureHuntTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		public TreasureHuntTests(RegionStart region)
		{
			_start = region.start;
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
		}

		[Fact]
		public void a_hunt_is_picked_and_its_mission_starts_with_the_players_team_in_the_log()
		{
			ITreasureHuntModel model = _start.ioc.getClass<ITreasureHuntModel>();
			Assert.True(model.isEventsAvalible());
			// No hunt is running yet, so tortuga_hunt is not available until it is run.
			Assert.False(model.isEventAvalible("tortuga_hunt"));

			// what the window's "select" does: the presenter runs the hunt, then goes to its fight
			bool answered = false;
			model.runEvent("tortuga_hunt", answer => answered = !answer.error);
			Assert.True(_start.runUntil(() => answered));

			Assert.True(model.isEventAvalible("tortuga_hunt"));
			TreasureHuntEventWrapper hunt = new TreasureHuntEventWrapper("tortuga_hunt");
			Assert.Equal(Data.GameObjects.THStatus.active, hunt.getStatus());
			Assert.NotNull(hunt.missionWrapper.mission);
			Assert.Equal(new[] { "tavern_brawl" }, hunt.missionWrapper.mission.active_episodes.ToArray());
			Data.GameObjects.GOTreasureHuntLogItem entry = _player.state.thunt.log.Last();
			Assert.Equal(_player.id, entry.user_id);
			Assert.Equal(new[] { "captain", "gunner" }, entry.team.Select(x => x.id).ToArray());

			// a second hunt while one runs is refused
			bool refused = false;
			// With tortuga_hunt running, a second run answers with an error.
			model.runEvent("tortuga_hunt", answer => refused = answer.error);
			Assert.True(_start.runUntil(() => refused));
		}
	}

	/// <summary>A hunt won: its mission finished, the region's hunt button shows its win window, whose claim gives the rewards</summary>
	public class TreasureHuntWinTests : IClassFixture<HuntRunningStart>
	{
		private readonly ServerStart _start;

		public TreasureHuntWinTests(HuntRunningStart hunt)
		{
			_start = hunt.start;
		}

		[Fact]
		public void the_win_window_of_a_hunt_won_claims_its_rewards_once()
		{
			Assert.True(_start.closeWindows());
			ITreasureHuntModel model = _start.ioc.getClass<ITreasureHuntModel>();
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Data.GameObjects.GOPlayer player = _start.ioc.getClass<IPlayerState>().state;

			// the hunt's mission won: the hunt is complete and its rewards (tortuga_hunt's template) wait
			IMissionModel mission = _start.ioc.getClass<IGameModel>().getMissionModel("tortuga_1");
			// The episode's win comes before the mission's finish, which then completes the hunt.
			mission.missionAction("tavern_brawl", "win");
			mission.missionFinish();
			Assert.True(_start.runUntil(() => model.hasCurrentReward()));
			Assert.Equal(Data.GameObjects.THStatus.complete, new TreasureHuntEventWrapper("tortuga_hunt").getStatus());
			// Gold is read after the finish, so only the claim's 1000 is counted.
			int gold = player.wealth.gold;

			// the region's hunt button opens the win window of the hunt's rewards; its claim gives them
			field<Button>(field<GlobalEventButton>(UnityEngine.Object.FindObjectOfType<RegionPresenter>(), "_treasureHuntBtn"), "_button").onClick.Invoke();
			Assert.True(_start.runUntil(() => gui.currentWindow is TreasureHuntWinWindow));
			field<Button>(gui.currentWindow, "_claimButton").onClick.Invoke();
			Assert.True(_start.runUntil(() => !model.hasCurrentReward()));
			Assert.Equal(gold + 1000, player.wealth.gold);

			// a second claim is refused: nothing more is given
			model.claim(reward => Assert.Fail("claimed twice"));
			// The condition is always false, so this only lets 2 seconds of frames pass for a
			// wrong answer to arrive, and its result is ignored.
			_start.runUntil(() => false, 2);
			Assert.Equal(gold + 1000, player.wealth.gold);
		}
	}
}
