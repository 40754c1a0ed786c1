/*
 * Sends the game to the background and back with Engine.pause and judges
 * restoreConnectionAfterResume by the lines it logs. With the server still up, a ping restores the
 * connection and the region stays on screen. When stopServer runs during the pause, the game
 * restarts with the reason after_resume_server_not_active and goes back to the splash screen.
 */
using System.Collections.Generic;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Session
{
	/// <summary>The game's return from the background: GameController.restoreConnectionAfterResume.</summary>
	public class ResumeTests
	{
		[Fact]
		public void a_short_suspend_checks_the_connection_with_a_ping_and_stays_on_the_region()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				List<string> log = new List<string>();
				Application.logMessageReceived += (message, stack, type) => log.Add(message);

				// A pause followed at once by a resume is the short suspend.
				Engine.pause(true);
				Engine.pause(false);

				Assert.True(start.runUntil(() => log.Exists(line => line.Contains("onConnectionRestored")), 10));
				Assert.DoesNotContain(log, line => line.Contains("after_resume"));
				Assert.Equal(ServerStart.FirstRegion, start.ioc.getClass<IGUIManager>().currentScreen.name);
			}
		}

		[Fact]
		public void a_server_gone_during_the_suspend_restarts_the_game_from_the_splash_screen()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				List<string> log = new List<string>();
				Application.logMessageReceived += (message, stack, type) => log.Add(message);

				Engine.pause(true);
				start.stopServer();
				// The stop gets half a second before the resume.
				System.Threading.Thread.Sleep(500);
				Engine.pause(false);

				// This is checked without a wait, so the restart reason is logged within the
				// pause(false) call itself.
				Assert.Contains(log, line => line.Contains("Restarting by reasone: after_resume_server_not_active"));
				Assert.True(start.runUntil(() => log.Exists(line => line.Contains("[GameController] Preparing resources...")), 10));
				Assert.NotNull(Object.FindObjectOfType<GameGUI.Other.SplashScreen>());
			}
		}
	}
}
