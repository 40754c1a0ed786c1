/*
 * FlogsStart runs an HttpListener on a free port on a background thread, keeping every form posted
 * to /addlog. It points the game's flogsServer setting at that listener and keeps every Unity log
 * line before the start reaches the first region. The tests read the AppLaunched form and the stat
 * lines session_start and client_sound. Both lists are filled on other threads, so every read
 * takes a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Core;
using Game;
using Game.Tests.Utilities;
using Platform;
using UnityEngine;
using Xunit;

namespace Game.Tests.Notifications
{
	/// <summary>The start against the server stand-in, its error-log server (Flogs) pointed at a listener that keeps the posted forms.</summary>
	public sealed class FlogsStart : IDisposable
	{
		private readonly HttpListener _flogs = new HttpListener();

		public FlogsStart()
		{
			int port = ServerStart.freePorts();
			// An HttpListener prefix must end in "/".
			_flogs.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_flogs.Start();
			// receive blocks in GetContext; closing the listener in Dispose makes GetContext throw
			// HttpListenerException, which ends the thread.
			new Thread(receive) { IsBackground = true }.Start();

			start = new ServerStart();
			Application.logMessageReceived += (message, stack, type) => { lock (log) log.Add(message); };
			// Set after construction but before toFirstRegion, so the launch report goes to the
			// listener.
			start.ioc.getClass<ISettings>().serviceSettings.flogsServer = "http://127.0.0.1:" + port;
			if (!start.toFirstRegion())
				throw new InvalidOperationException("the start did not reach the first region");
		}

		public ServerStart start { get; private set; }

		public readonly List<string> log = new List<string>();

		// the forms posted to /addlog
		public readonly List<NameValueCollection> flogs = new List<NameValueCollection>();

		private void receive()
		{
			while (_flogs.IsListening)
			{
				HttpListenerContext context;
				try { context = _flogs.GetContext(); }
				catch (HttpListenerException) { return; }
				// The body is read for every request, but only POST /addlog forms are kept, parsed
				// as URL-encoded name-value pairs; every request is answered 200.
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/addlog")
					lock (flogs) flogs.Add(HttpUtility.ParseQueryString(body));
				context.Response.StatusCode = 200;
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			start.Dispose();
			_flogs.Close();
		}
	}

	/// <summary>The error-log uploader Flogs and the stat events of the start.</summary>
	public class ErrorLogAndStatTests : IClassFixture<FlogsStart>
	{
		private readonly FlogsStart _game;

		public ErrorLogAndStatTests(FlogsStart game)
		{
			_game = game;
		}

		[Fact]
		public void the_start_posts_the_app_launch_to_the_error_log_server_with_the_devices_id_and_the_games_version()
		{
			IPlatformStuff platform = _game.start.ioc.getClass<IPlatformStuff>();
			NameValueCollection launch = null;
			// The form is looked up under the lock because receive adds to the list from its own
			// thread.
			Assert.True(_game.start.runUntil(() => { lock (_game.flogs) launch = _game.flogs.FirstOrDefault(form => form["type"] == "AppLaunched"); return launch != null; }, 10));

			Assert.Equal("Pirates", launch["project"]);
			Assert.Equal(platform.getDeviceId(), launch["client_id"]);
			Assert.Equal(platform.version, launch["version"]);
			// The log field is multi-line text; each entry must be followed by a newline.
			Assert.Contains("Device ID: " + platform.getDeviceId() + "\n", launch["log"]);
			Assert.Contains("Version: " + platform.version + "\n", launch["log"]);
		}

		[Fact]
		public void the_start_sends_the_session_start_and_the_sound_state_with_the_players_id_and_version()
		{
			string userId = _game.start.ioc.getClass<IGameController>().userId;
			string version = _game.start.ioc.getClass<IPlatformStuff>().version;
			List<string> log;
			// Copied under the lock, then searched outside it.
			lock (_game.log) log = _game.log.ToList();

			// Exactly one session_start line must exist. Its fields are written as
			// name/suffix=value with spaces around them, so the spaces in the checks keep a longer
			// id from matching.
			string session = Assert.Single(log, line => line.Contains("pirates: session_start "));
			Assert.Contains(" uid/s=" + userId + " ", session);
			Assert.Contains(" client_version/s=" + version, session);
			string sound = Assert.Single(log, line => line.Contains("pirates: client_sound "));
			// Only the sfx field's presence is checked, not its value.
			Assert.Contains(" sfx/ui8=", sound);
			Assert.Contains(" uid/s=" + userId + " ", sound);
		}
	}
}
