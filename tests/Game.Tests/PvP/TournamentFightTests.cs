/*
 * Plays tournament fights without running the battle: fight builds a GUIPVPMediator for the cup,
 * the rival and the active instance, waits for the prepare window, calls the private autoBattle,
 * and once the battle screen is up writes the wanted outcome into the mediator's _battleResult
 * before calling battleEnd. RatingChangeTests reuses it through the internal static overload. The
 * test enters the cup, loses to 2003, then beats the same rival and checks the rating, the places
 * and the score after each fight.
 */
using System.Linq;
using System.Reflection;
using Core;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Game.Battle;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Tournament;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	/// <summary>A tournament fight against the entrant one place above, as the tournament window's attack starts it (GUIPVPMediator)</summary>
	public class TournamentFightTests : IClassFixture<RegionStart>
	{
		private const string Cup = "weekly_cup";
		private readonly ServerStart _start;
		private readonly IPlayerState _player;

		public TournamentFightTests(RegionStart region)
		{
			_start = region.start;
			_player = _start.ioc.getClass<IPlayerState>();
		}

		/// <summary>
		/// Read again on every access, so each assertion sees the place and score of the latest
		/// state.
		/// </summary>
		private GOTournamentUser self { get { return _player.state.tournaments.getAllData(Cup).userById(_player.id); } }

		// The attack of the tournament window (TournamentPresenter.onAttackUser), the prepare window's auto battle, and the
		// battle's end with its result as the arena gives it (the fight itself is not run headless)
		internal static GUIPVPMediator fight(ServerStart start, string rival, bool win)
		{
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			GOTournamentAllData cup = start.ioc.getClass<IPlayerState>().state.tournaments.getAllData(Cup);
			var mediator = TheGame.ioc.instantiateWithDependencies<GUIPVPMediator>(Cup, rival, cup.active.instance_id,
				new BattleFlowParameters {isReplayButtonAvailable = false});
			Assert.True(start.runUntil(() => gui.currentWindow is BattlePrepareWindow, 10));

			// Private method; false is its only argument.
			typeof(GUIPVPMediator).GetMethod("autoBattle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mediator, new object[] { false });
			Assert.True(start.runUntil(() => gui.currentScreen is BattleScreen, 20));

			// The outcome is set on the mediator's own result object, so battleEnd reports this
			// result and not one from a fight.
			BattleResult result = field<BattleResult>(mediator, "_battleResult");
			result.isWin = win;
			result.enemy_killed = win ? new[] { 1 } : new int[0];
			// A win kills enemy 1 and loses no one; a loss kills team member 0 and leaves the
			// enemy untouched.
			result.team_killed = win ? new int[0] : new[] { 0 };
			// battleEnd is looked up on GUIBaseBattleMediator because a private method of a base
			// class is not found through the derived type.
			typeof(GUIBaseBattleMediator).GetMethod("battleEnd", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mediator, null);
			// Returns only once the result data have arrived, so callers can read the new rating
			// straight away.
			Assert.True(start.runUntil(() => result.resultDataReceived, 10));
			return mediator;
		}

		private void fight(string rival, bool win)
		{
			fight(_start, rival, win);
		}

		[Fact]
		public void a_lost_tournament_fight_costs_rating_and_a_won_one_takes_the_rivals_place_by_the_elo_rule()
		{
			_start.ioc.getClass<ITournamentModel>().enter(Cup);
			Assert.True(_start.runUntil(() => _player.state.tournaments.statused(Cup) == TournamentStatus.Active));
			Assert.Equal(4, self.place);
			Assert.Equal(340, _player.state.rating.player);

			// lost to Mary Read (120): 32 * (0 - 0.78) = -25, the place kept
			int[] change = null;
			// The event's payload is cast to int[]; the check below expects it to hold the old
			// rating, then the new one.
			_start.ioc.getClass<IEventDispatcher>().addEventListener("rating_changes", x => change = (int[]) x);
			fight("2003", false);
			Assert.True(_start.runUntil(() => _player.state.rating.player != 340, 5));
			Assert.Equal(315, _player.state.rating.player);
			Assert.Equal(new[] { 340, 315 }, change);
			Assert.Equal(4, self.place);
			// count is 1 after a single fight, even though the fight was lost.
			Assert.Equal(1, self.count);

			// won against her (now 145): 32 * (1 - 0.73) = +9, the two places swapped
			fight("2003", true);
			Assert.True(_start.runUntil(() => self.place == 3, 5));
			// 315 + 9 = 324; the score of 9 below equals the points gained by the win.
			Assert.Equal(324, _player.state.rating.player);
			Assert.Equal(4, _player.state.tournaments.getAllData(Cup).userById("2003").place);
			Assert.Equal(9, self.score);
			// After the swap the player is at place 3, so the entrant now one place above, 2002,
			// is the only one attackable.
			Assert.Equal(new[] { "2002" }, _player.state.tournaments.getAllData(Cup).usersWrapped(_player.id).Where(x => x.isAttackable).Select(x => x.userId));
		}
	}
}
