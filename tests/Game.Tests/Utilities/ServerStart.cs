using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Core;
using GameGUI;
using UnityEngine;

namespace Game.Tests.Utilities
{
	/// <summary>
	/// The server stand-in in its own process on free ports of this machine, and the start run against it: the settings'
	/// router points at the stand-in before the first frame, as a configuration would.
	/// </summary>
	public sealed class ServerStart : IDisposable
	{
		public const string FirstRegion = "sc_region_1";

		private readonly Process _server;

		public ServerStart() : this(new string[0])
		{
		}

		/// <summary>The start against a stand-in whose world has these parts too (JSON objects merged into its world).</summary>
		public static ServerStart withWorldParts(params string[] worldParts)
		{
			return new ServerStart(worldParts);
		}

		/// <summary>The start against a stand-in whose player has the quest (a file of files/quests) active, these nodes waiting for their client actions.</summary>
		public static ServerStart withActiveQuest(string quest, params string[] nodes)
		{
			// each node becomes an entry like "n": {"status": "active", "needs_client_actions":
			// "init"}
			string active = string.Join(", ", Array.ConvertAll(nodes, node => "\"" + node + "\": {\"status\": \"active\", \"needs_client_actions\": \"init\"}"));
			return withWorldParts("{\"player\": {\"quests\": {\"current\": {\"" + quest + "\": {\"status\": \"active\", \"start_quest\": 1764547300, \"nodes\": {" + active + "}}}}}}");
		}

		/// <summary>The game settings as the game saves them locally (GameSettings: localsave/game_settings.json).</summary>
		public static string savedSettings { get { return Path.Combine(Application.persistentDataPath, "data/localsave/game_settings.json"); } }

		/// <summary>Deletes the saved game settings, where there are any: the next start is a fresh install's.</summary>
		public static void deleteSavedSettings()
		{
			if (File.Exists(savedSettings))
				File.Delete(savedSettings);
		}

		private ServerStart(string[] worldParts)
		{
			port = freePorts();
			string parts = "";
			foreach (string part in worldParts)
			{
				// each part gets its own file named by a new GUID, so starts running side by side
				// do not write over each other's parts
				string file = Path.Combine(Path.GetTempPath(), "world-part-" + Guid.NewGuid().ToString("N") + ".json");
				File.WriteAllText(file, part);
				parts += string.Format(" --part \"{0}\"", file);
			}
			// the test binaries sit five folders below the root, as in
			// tests/Game.Tests/bin/<configuration>/<framework>/
			string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
			// the trailing '/' is trimmed so GetDirectoryName drops the framework folder:
			// ".../bin/Debug/net10.0/" gives "Debug"
			string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
			string server = Path.Combine(root, "stubs/GameServer/bin", configuration, "net10.0/GameServer.dll");
			ProcessStartInfo info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1}{2}", server, port, parts))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			_server = Process.Start(info);
			string ready = _server.StandardOutput.ReadLine();
			if (ready == null || !ready.StartsWith("listening"))
				throw new InvalidOperationException("the server stand-in did not start: " + ready);
			// the stand-in logs each message: its output is read on, or it would stop once the pipe is full
			Thread drain = new Thread(() => { while (_server.StandardOutput.ReadLine() != null) { } }) { IsBackground = true };
			drain.Start();

			// a new start has no warnings open: the static stack of the last start's warnings (never closed) goes
			((System.Collections.Generic.Stack<GameGUI.Windows.SimpleWarningWindow>) typeof(GameGUI.Windows.SimpleWarningWindow)
				.GetField("_messageStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
			Engine.start(typeof(TheGame).Assembly);
			ioc = TheGame.ioc;
			ioc.getClass<ISettings>().serverConfigurations.routerUrl = "http://127.0.0.1:" + port;
		}

		public int port { get; private set; }

		public IIoC ioc { get; private set; }

		/// <summary>Frames until the condition holds, giving the network its time; false after the timeout.</summary>
		public bool runUntil(Func<bool> condition, int seconds = 30)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				if (condition())
					return true;
				Engine.frame();
				Thread.Sleep(1);
			}
			// the condition is checked once more after the deadline, so the result of the last
			// frame still counts
			return condition();
		}

		/// <summary>The start, from Bootstrap to the first region screen.</summary>
		public bool toFirstRegion()
		{
			IGUIManager gui = ioc.getClass<IGUIManager>();
			return runUntil(() => gui.currentScreen != null && gui.currentScreen.name == FirstRegion);
		}

		/// <summary>Closes the open windows and those that open in the frames that follow (the start's messages, the current offer...).</summary>
		public bool closeWindows()
		{
			IGUIManager gui = ioc.getClass<IGUIManager>();
			// the run ends only after more than 10 frames in a row with no window, since windows
			// keep opening in later frames; each close restarts the count
			int idleFrames = 0;
			return runUntil(() =>
			{
				if (gui.currentWindow != null)
				{
					gui.currentWindow.close(true, false);
					idleFrames = 0;
				}
				return ++idleFrames > 10;
			});
		}

		/// <summary>The stand-in goes away: its connections drop.</summary>
		public void stopServer()
		{
			if (!_server.HasExited)
				_server.Kill();
			_server.WaitForExit();
		}

		public void Dispose()
		{
			if (!_server.HasExited)
			{
				_server.StandardInput.Close();
				if (!_server.WaitForExit(3000))
					_server.Kill();
			}
			// the battle controller's instance is static: a battle left on its screen goes with its world
			typeof(Game.Battle.BattleController).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			Engine.reset();
		}

		// a port P with P + 1 free too (HTTP and TCP of the stand-in)
		public static int freePorts()
		{
			while (true)
			{
				// port 0 lets the system pick; P stays bound while P + 1 is tried, so the same
				// port is not handed back, and on a clash a new pair is tried
				TcpListener first = new TcpListener(IPAddress.Loopback, 0);
				first.Start();
				int port = ((IPEndPoint) first.LocalEndpoint).Port;
				try
				{
					TcpListener second = new TcpListener(IPAddress.Loopback, port + 1);
					second.Start();
					second.Stop();
					return port;
				}
				catch (SocketException)
				{
				}
				finally
				{
					first.Stop();
				}
			}
		}
	}
}
