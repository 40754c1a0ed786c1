using System.Linq;
using System.Reflection;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Tournament;
using Xunit;

namespace Game.Tests.PvP
{
	/// <summary>The rating-change pop-up (RatingChangedWaiter) after a tournament fight, once the player is back in the region</summary>
	public class RatingChangeTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;

		public RatingChangeTests(RegionStart region)
		{
			_start = region.start;
		}

		[Fact]
		public void after_a_lost_tournament_fight_the_region_shows_the_old_rating_and_its_change()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			// Entered here because this class has its own start.
			_start.ioc.getClass<ITournamentModel>().enter("weekly_cup");
			Assert.True(_start.runUntil(() => player.state.tournaments.statused("weekly_cup") == TournamentStatus.Active));

			// lost to Mary Read: 340 -> 315; the arena's end shows the battle's end window, its closing leads back to the region
			GUIPVPMediator mediator = TournamentFightTests.fight(_start, "2003", false);
			// No pop-up while the battle's screen is still on.
			Assert.Null(UnityEngine.Object.FindObjectOfType<RatingChange>());
			// A private method of the base mediator, so it is called by reflection.
			typeof(GUIBaseBattleMediator).GetMethod("showBattleEndDialog", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mediator, null);
			Assert.True(_start.runUntil(() => gui.getAllWindows<BattleEndWindow>().Count > 0, 5));
			gui.getAllWindows<BattleEndWindow>().Last().close(true, false);
			Assert.True(_start.runUntil(() => gui.currentScreen is RegionScreen, 5));
			// the player closes the windows left open in the region (the prepare window, the start's message)
			while (gui.currentWindow != null)
			{
				gui.currentWindow.close(true, false);
				_start.runUntil(() => false, 1);
			}

			Assert.True(_start.runUntil(() => UnityEngine.Object.FindObjectOfType<RatingChange>() != null, 10));
			RatingChange popup = UnityEngine.Object.FindObjectOfType<RatingChange>();
			// The pop-up shows the old rating and the change, while the state already holds the
			// new 315.
			Assert.Equal("340", popup.currentRatingText.text);
			Assert.Equal("-25", popup.ratingChangeText.text);
			Assert.Equal(315, player.state.rating.player);
		}
	}
}
