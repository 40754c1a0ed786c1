using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Game.Tests.Server
{
	/// <summary>The game-server stand-in in a process of its own, on free ports of 127.0.0.1 (HTTP on port, TCP on port + 1).</summary>
	public sealed class GameServerProcess : IDisposable
	{
		private readonly Process _process;

		public int port { get; }

		public GameServerProcess()
		{
			port = freePortPair();
			string testDirectory = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			string configuration = Path.GetFileName(Path.GetDirectoryName(testDirectory));
			string root = Path.GetFullPath(Path.Combine(testDirectory, "..", "..", "..", "..", ".."));
			string server = Path.Combine(root, "stubs", "GameServer", "bin", configuration, "net10.0", "GameServer.dll");
			_process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --port {port}")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false
			});
			string line;
			while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening on"))
			{
			}
		}

		public void Dispose()
		{
			_process.StandardInput.Close();
			if (!_process.WaitForExit(5000))
			{
				_process.Kill();
			}
			_process.Dispose();
		}

		private static int freePortPair()
		{
			while (true)
			{
				TcpListener first = new TcpListener(IPAddress.Loopback, 0);
				first.Start();
				int candidate = ((IPEndPoint)first.LocalEndpoint).Port;
				try
				{
					TcpListener second = new TcpListener(IPAddress.Loopback, candidate + 1);
					second.Start();
					second.Stop();
					return candidate;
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
