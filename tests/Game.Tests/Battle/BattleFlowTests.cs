using System;
using System.Collections.Generic;
using System.Reflection;
using Core;
using Data.Server.Battle;
using Game.Battle;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using Server.Auxiliary;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Battle
{
	/// <summary>A battle of a map encounter from the region screen, as the map starts it (GUIEncounterMediator), against the stand-in.</summary>
	public class BattleFlowTests : IClassFixture<BattleFlowTests.Start>
	{
		public class Start : IDisposable
		{
			public readonly ServerStart server = new ServerStart();
			public readonly bool inRegion;

			public Start()
			{
				inRegion = server.toFirstRegion();
			}

			public void Dispose() => server.Dispose();
		}

		private readonly ServerStart _start;

		public BattleFlowTests(Start start)
		{
			Assert.True(start.inRegion);
			_start = start.server;
		}

		[Fact]
		public void an_encounter_battle_is_previewed_prepared_and_started_on_the_battle_screen()
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			// without the preview window, as the encounter's repeat starts it (the preview's fight button closes the window with
			// GUIAnimation's fader, which fails on the placeholder)
			var mediator = IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, "tortuga_1", new BattleFlowParameters { isPreviewWindowAvailable = false });

			// the preview (battle_preview): the episode's enemy from the stand-in's world, then the prepare window
			Assert.True(_start.runUntil(() => gui.currentWindow is BattlePrepareWindow, 10));
			List<HeroesPack> enemies = field<List<HeroesPack>>(mediator, "_enemies");
			// Assert.Single also fails if the first pack holds more than the one enemy.
			Assert.Equal("navigator", Assert.Single(enemies[0].heroes).HeroName);
			Assert.Equal(50, field<int>(mediator, "_attackProbability"));

			// the prepare window's auto battle (BattlePreparePresenter.onAutoBattle -> autoBattle): the presenter's init stops at the
			// window's show (GUIAnimation's fader on the placeholder), before the mediator subscribes to it; its handler is called as it would be
			field<Button>(gui.currentWindow, "_autoBattleButton").onClick.Invoke();
			typeof(GUIBaseBattleMediator).GetMethod("autoBattle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mediator, new object[] { false });

			// battle_start accepted: the battle screen of the encounter's arena
			Assert.True(_start.runUntil(() => gui.currentScreen is BattleScreen, 20));
		}

		[Fact]
		public void the_stand_in_refuses_a_battle_of_an_episode_that_is_not_active()
		{
			var server = IoCHelper.instantiate<BattleServer>();
			bool answered = false;
			// If the callback runs at all, the battle was accepted.
			server.requestBattle("pve", new SMBattlePreviewParams { mission = "tortuga_1", episode = "no_such_episode" }, x => answered = true);

			// The result of runUntil is ignored: timing out is the expected outcome, because a
			// refusal shows as no answer at all. A wait of 3 keeps it short.
			_start.runUntil(() => answered, 3);
			Assert.False(answered);
			// A refused request must also leave no battle id behind.
			Assert.True(string.IsNullOrEmpty(server.currentBattleId));
		}

		[Fact]
		public void a_won_battle_is_sent_and_the_stand_in_finishes_the_episode_with_its_reward()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			var server = IoCHelper.instantiate<BattleServer>();
			Dictionary<string, object> preview = null;
			// This mission and episode are used only by this test, so finishing them does not
			// disturb the tortuga_1 tests that share the fixture.
			server.requestBattle("pve", new SMBattlePreviewParams { mission = "patrol@sc_region_1", episode = "ship_1" }, x => preview = x);
			Assert.True(_start.runUntil(() => preview != null, 10));
			Assert.False(string.IsNullOrEmpty(server.currentBattleId));

			bool started = false;
			// The start has to be acknowledged before sendFinishBattle, since the finish refers to
			// the battle that was started.
			server.sendStartBattle(false, x => started = true, null);
			Assert.True(_start.runUntil(() => started, 10));

			RecompenseHandle reward = null;
			// enemy_killed holds index 0, the episode's single enemy, and team_killed is empty: no
			// hero was lost.
			server.sendFinishBattle(new BattleResult { isWin = true, reason = BattleReason.Finish, enemy_killed = new[] { 0 }, team_killed = new int[0] }, x => reward = x);
			Assert.True(_start.runUntil(() => reward != null, 10));

			Assert.Equal(100, reward.recompense.gold);
			Assert.Equal(20, reward.recompense.exp);
			// A finished episode moves from the mission's active list to its finished list.
			Assert.Contains("ship_1", player.state.missions.active["patrol@sc_region_1"].finished_episodes);
			Assert.DoesNotContain("ship_1", player.state.missions.active["patrol@sc_region_1"].active_episodes);
		}
	}
}
