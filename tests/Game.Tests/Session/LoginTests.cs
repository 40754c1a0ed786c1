/*
 * Drives the game start through ServerStart and checks what the player has once it ends. Three
 * tests create a ServerStart, some with added world JSON, call toFirstRegion and then read state
 * through start.ioc. The last test starts the Engine itself with the router pointed at a port
 * where nothing answers, so it calls Engine.reset at its end. Log handlers gather Unity log lines
 * so that a test can assert on text the game logs.
 */
using System.Collections.Generic;
using Core;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Session
{
	/// <summary>Log in and load the game: Bootstrap, GameController's router, meta, sign-in, data download and game start, to the first region.</summary>
	public class LoginTests
	{
		private readonly List<string> _errors = new List<string>();

		private void collectErrors()
		{
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type == LogType.Error)
					_errors.Add(message);
			};
		}

		[Fact]
		public void the_start_signs_in_loads_the_data_and_opens_the_first_region_with_the_worlds_player()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());

				IPlayerState player = start.ioc.getClass<IPlayerState>();
				Assert.True(player.inited);
				Assert.Equal("1001", player.id);
				Assert.Equal("Captain Flint", player.state.nickname);
				Assert.Equal(5000, player.state.wealth.gold);
				Assert.Equal(new[] { "captain", "gunner" }, player.playerTeam);
				// Once the start is through, the first region has an active mission.
				Assert.NotNull(start.ioc.getClass<Game.Mission.IMissionHelper>().getActiveMission(ServerStart.FirstRegion));
			}
		}

		[Fact]
		public void a_restart_reconnects_and_returns_to_the_region_the_server_kept_as_current()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				IGameModel game = start.ioc.getClass<IGameModel>();
				Assert.Equal(ServerStart.FirstRegion, game.remoteLoad("currentMission"));
				// Errors are gathered only from here on, so the final assertion covers the restart
				// alone.
				collectErrors();

				start.ioc.getClass<IGameController>().restartTheGame(true, "test");
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				// Because && binds tighter than ||, this waits for either the bootstrap screen or
				// a player that is no longer inited. Either one shows the restart has begun before
				// the next toFirstRegion.
				Assert.True(start.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == "bootstrap" || !start.ioc.getClass<IPlayerState>().inited));

				Assert.True(start.toFirstRegion());
				Assert.True(start.ioc.getClass<IPlayerState>().inited);
				Assert.DoesNotContain(_errors, error => error.Contains("failed to get currentMission"));
			}
		}

		[Fact]
		public void a_server_reboot_in_the_players_service_options_shows_the_reconnect_timer_on_the_region()
		{
			long rebootAt = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600;
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"service_options\": {\"reboot_at\": " + rebootAt + "}}}"))
			{
				Assert.True(start.toFirstRegion());
				Assert.True(start.runUntil(() => System.Array.Exists(Object.FindObjectsOfType<TimerHint>(), hint => hint.isReconnect), 5));
				// rebootAt was set 600 seconds ahead, so the countdown read here can only lie
				// between 1 and 600.
				Assert.InRange(start.ioc.getClass<IRebootHintModel>().secondsTillReboot, 1, 600);
			}
		}

		[Fact]
		public void without_an_answering_server_the_start_stops_at_the_router_check_on_the_splash_screen()
		{
			Engine.start(typeof(TheGame).Assembly);
			// The router URL gets a port from ServerStart.freePorts with no ServerStart serving
			// it, so the router check gets no answer.
			TheGame.ioc.getClass<ISettings>().serverConfigurations.routerUrl = "http://127.0.0.1:" + ServerStart.freePorts();
			List<string> stats = new List<string>();
			Application.logMessageReceived += (message, stack, type) => stats.Add(message);

			Assert.True(Engine.runUntil(() => stats.Exists(line => line.Contains("run_step_server_app_id_check") && line.Contains("status/pd=fail")), 3000));
			// A predicate that never holds runs the engine for the full limit of 30, so the start
			// settles after the failed check.
			Engine.runUntil(() => false, 30);

			Assert.NotNull(Object.FindObjectOfType<GameGUI.Other.SplashScreen>());
			Assert.False(TheGame.ioc.getClass<IPlayerState>().inited);
			Engine.reset();
		}
	}
}
