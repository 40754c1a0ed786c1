/*
 * Checks the reward of a finished tournament. FinishedCupStart starts from world JSON in which the
 * weekly cup already holds a reward for place 2 worth 1000 gold. The test opens the preview
 * through TournamentPresenter, checks that the claim button replaces the enter button, claims, and
 * checks that the gold grows once and that a second claim adds nothing.
 */
using System.Linq;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Tournament;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	/// <summary>The start with the weekly cup finished: the player came second, its reward waits to be claimed</summary>
	public sealed class FinishedCupStart : System.IDisposable
	{
		/// <summary>
		/// The place in this JSON is what the preview's _place text must show, and the gold is what
		/// a claim adds.
		/// </summary>
		public readonly ServerStart start = ServerStart.withWorldParts(
			@"{""player"": {""tournaments"": {""rewards"": {""weekly_cup"": {""instance_id"": ""weekly_cup-1"", ""place"": 2, ""rating"": 0, ""rewards"": {""gold"": 1000}}}}}}");

		public FinishedCupStart()
		{
			Assert.True(start.toFirstRegion());
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>A finished tournament's reward, claimed from the tournament's preview window as TournamentPresenter opens it</summary>
	public class TournamentRewardsTests : IClassFixture<FinishedCupStart>
	{
		private readonly ServerStart _start;

		public TournamentRewardsTests(FinishedCupStart finished)
		{
			_start = finished.start;
		}

		[Fact]
		public void a_finished_tournaments_reward_for_the_players_place_is_claimed_once_from_its_preview()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			// The waiting reward alone makes the cup's status Finished before anything is clicked.
			Assert.Equal(TournamentStatus.Finished, player.state.tournaments.statused("weekly_cup"));
			int gold = player.state.wealth.gold;

			global::Core.IoCHelper.instantiate<TournamentPresenter>();
			TournamentPreviewWindow preview = gui.getAllWindows<TournamentPreviewWindow>().Last();
			Button claim = field<Button>(preview, "_claimButton");
			// The claim button only appears after the presenter has loaded the cup, so the test
			// waits up to 5 for it.
			Assert.True(_start.runUntil(() => claim.gameObject.activeSelf, 5));
			Assert.False(field<Button>(preview, "_enterButton").gameObject.activeSelf);
			Assert.Equal("2", field<Text>(preview, "_place").text);

			claim.onClick.Invoke();
			// Claiming moves the status off Finished; the test does not depend on which status
			// follows.
			Assert.True(_start.runUntil(() => player.state.tournaments.statused("weekly_cup") != TournamentStatus.Finished));
			Assert.Equal(gold + 1000, player.state.wealth.gold);

			// the reward is gone: a second claim gives nothing
			_start.ioc.getClass<ITournamentModel>().claim("weekly_cup", x => { });
			_start.runUntil(() => false, 2);
			// Still one reward's worth: gold + 1000.
			Assert.Equal(gold + 1000, player.state.wealth.gold);
		}
	}
}
