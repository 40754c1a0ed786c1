/*
 * Covers the network layer in three tests that share no fixture. Two tests start their own
 * ServerStart and dispose of it through using: one checks a storage message's round trip into the
 * player's state, the other stops the server and waits for the reconnect box. The third starts
 * only the Engine and routes messages by hand through a ServerMessageRouter whose handler object
 * counts its calls. Error lines are caught through Application.logMessageReceived.
 */
using System.Collections.Generic;
using Data.Server.Game;
using Game.Tests.Utilities;
using GameGUI;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>The game's connection to its server: a message round trip, routing, and a dropped connection.</summary>
	public class ConnectionTests
	{
		[Fact]
		public void a_message_sent_by_the_game_is_answered_and_the_state_change_it_carries_reaches_the_player()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());
				ServerAnswer answer = null;

				// The answer arrives through the callback, so the test polls for it rather than
				// reading a return value.
				start.ioc.getClass<IServer>().sendMessage(new SMStorageSet("last_port", "tortuga"), received => answer = received);

				Assert.True(start.runUntil(() => answer != null, 10));
				Assert.False(answer.error);
				// The stored value must reach the player's own storage, not just the server's
				// answer.
				Assert.Equal("tortuga", start.ioc.getClass<IPlayerState>().state.storage["last_port"]);
			}
		}

		[Fact]
		public void a_message_that_no_handler_takes_is_reported_and_left_alone()
		{
			Engine.start(typeof(TheGame).Assembly);
			List<string> errors = new List<string>();
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
			Handled handled = new Handled();
			// The router is given the Handled instance and calls its methods marked with
			// ServerMessageHandler for matching message names.
			ServerMessageRouter<ServerMessageHandler> router = new ServerMessageRouter<ServerMessageHandler>(TheGame.ioc.getClass<ILog>(), handled, "test", true);

			router.routeMessage("game_start", new Dictionary<string, object> { { "a", 1 } });
			router.routeMessage("no_such_message", new Dictionary<string, object>());

			// game_start reached gameStart once; no_such_message reached no method and only logged
			// an error.
			Assert.Equal(1, handled.count);
			Assert.Contains(errors, error => error.Contains("Can't find the handler for the message 'no_such_message'"));
			Engine.reset();
		}

		private class Handled
		{
			public int count;

			[ServerMessageHandler("game_start")]
			public void gameStart(Dictionary<string, object> message)
			{
				count++;
			}
		}

		[Fact]
		public void a_dropped_connection_is_noticed_and_the_game_offers_to_reconnect()
		{
			using (ServerStart start = new ServerStart())
			{
				Assert.True(start.toFirstRegion());

				List<string> log = new List<string>();
				Application.logMessageReceived += (message, stack, type) => log.Add(message);

				start.stopServer();

				// The exact type is compared, so only a plain MessageBoxWindow counts and none of
				// its subclasses; up to 20 is allowed for the drop to be noticed.
				Assert.True(start.runUntil(() => System.Array.Exists(Object.FindObjectsOfType<MessageBoxWindow>(), window => window.GetType() == typeof(MessageBoxWindow)), 20));
				// The closed connection must also pass through onConnectionClosed, as the log
				// shows.
				Assert.Contains(log, line => line.Contains("onConnectionClosed"));
			}
		}
	}
}
