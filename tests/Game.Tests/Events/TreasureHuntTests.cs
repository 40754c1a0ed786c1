using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Mission;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.TreasureHunt;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Events
{
	/// <summary>The start with the rewards of a hunt won waiting to be claimed</summary>
	public sealed class HuntWonStart : System.IDisposable
	{
		public readonly ServerStart start = ServerStart.withWorldParts(
			@"{""player"": {""thunt"": {""rewards"": {""ident"": ""tortuga_hunt"", ""rewards"": {""gold"": 1000, ""premium"": 15}}}}}");

		public HuntWonStart()
		{
			Assert.True(start.toFirstRegion());
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>The treasure hunt from the region's button: the hunts of the event, a hunt picked, its log, a hunt won's rewards</summary>
	public class TreasureHuntTests : IClassFixture<HuntWonStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		public TreasureHuntTests(HuntWonStart huntWon)
		{
			_start = huntWon.start;
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
		}

		[Fact]
		public void a_hunt_is_picked_and_its_mission_starts_with_the_players_team_in_the_log()
		{
			ITreasureHuntModel model = _start.ioc.getClass<ITreasureHuntModel>();
			Assert.True(model.isEventsAvalible());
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
			model.runEvent("tortuga_hunt", answer => refused = answer.error);
			Assert.True(_start.runUntil(() => refused));
		}

		[Fact]
		public void the_win_window_of_a_hunt_won_claims_its_rewards_once()
		{
			Assert.True(_start.closeWindows());
			ITreasureHuntModel model = _start.ioc.getClass<ITreasureHuntModel>();
			int gold = _player.state.wealth.gold, premium = _player.state.wealth.premium;

			// the region's hunt button opens the win window of the hunt's rewards; its claim gives them
			field<Button>(field<GlobalEventButton>(UnityEngine.Object.FindObjectOfType<RegionPresenter>(), "_treasureHuntBtn"), "_button").onClick.Invoke();
			Assert.True(_start.runUntil(() => _gui.currentWindow is TreasureHuntWinWindow));
			field<Button>(_gui.currentWindow, "_claimButton").onClick.Invoke();
			Assert.True(_start.runUntil(() => !model.hasCurrentReward()));
			Assert.Equal(gold + 1000, _player.state.wealth.gold);
			Assert.Equal(premium + 15, _player.state.wealth.premium);

			// a second claim is refused: nothing more is given
			model.claim(reward => Assert.Fail("claimed twice"));
			_start.runUntil(() => false, 2);
			Assert.Equal(gold + 1000, _player.state.wealth.gold);
		}
	}
}
