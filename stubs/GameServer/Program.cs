// Stands in for the game's server: a small working replacement that speaks the client's protocols on 127.0.0.1
// and answers from the world kept in world.json beside it.
//
//   dotnet run --project stubs/GameServer -- [--port P] [--world path] [--part path]...
//
// Ports (only 127.0.0.1 is ever bound):
//   P     HTTP: lobby (get_backends), router, meta, social/application sign-in, files (default P = 8650,
//         the port named by the client's Resources/Settings/server_configurations.json);
//   P + 1 TCP game connection (Game, Chat and UserInfo roles alike): JSON objects ended by a zero byte.
// The world is read from --world (default: world.json beside the program), with the parts of its "world" folder merged in
// and then each --part file (a world part of a run of its own);
// what requests change is kept in memory
// for the life of the process, the file is not written.
// Prints "listening on 127.0.0.1:P" when ready; stops when stdin closes, on Ctrl+C (SIGINT) or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		private const int DefaultPort = 8650;

		public static int Main(string[] args)
		{
			int port = DefaultPort;
			string worldPath = Path.Combine(AppContext.BaseDirectory, "world.json");
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
				{
					port = int.Parse(args[++i]);
				}
				else if (args[i] == "--world" && i + 1 < args.Length)
				{
					worldPath = args[++i];
				}
				else if (args[i] == "--part" && i + 1 < args.Length)
				{
					parts.Add(args[++i]);
				}
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port P] [--world path] [--part path]...");
					return 2;
				}
			}

			World world = World.load(worldPath, parts);
			HttpFront http = new HttpFront(world, port, port + 1, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(worldPath)), "files"));
			TcpFront tcp = new TcpFront(world, port + 1);
			try
			{
				http.start();
				tcp.start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("cannot listen on 127.0.0.1:{0}/{1}: {2}", port, port + 1, e.Message);
				return 1;
			}
			Console.WriteLine("listening on 127.0.0.1:{0} (http), 127.0.0.1:{1} (tcp), world {2}", port, port + 1, worldPath);
			Console.Out.Flush();

			ManualResetEventSlim stop = new ManualResetEventSlim();
			Action<PosixSignalContext> onSignal = context =>
			{
				context.Cancel = true;
				stop.Set();
			};
			using PosixSignalRegistration onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
			using PosixSignalRegistration onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
			Thread stdinWatch = new Thread(() =>
			{
				try
				{
					while (Console.In.ReadLine() != null)
					{
					}
				}
				catch (Exception)
				{
				}
				stop.Set();
			});
			stdinWatch.IsBackground = true;
			stdinWatch.Start();

			stop.Wait();
			tcp.stop();
			http.stop();
			Console.WriteLine("stopped");
			return 0;
		}
	}
}
