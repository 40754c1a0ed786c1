// The host example: does Unity's part and no more. It runs the game's start, then pumps frames
// until the game quits or the number of seconds given on the command line has passed.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

public static class Program
{
	private const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;

		UnityEngine.Engine.start(typeof(TheGame).Assembly);

		Stopwatch clock = Stopwatch.StartNew();
		while (!UnityEngine.Engine.quitRequested && clock.Elapsed.TotalSeconds < seconds)
		{
			double frameStart = clock.Elapsed.TotalSeconds;
			UnityEngine.Engine.frame(FrameTime);
			int rest = (int)((FrameTime - (clock.Elapsed.TotalSeconds - frameStart)) * 1000);
			if (rest > 0)
			{
				Thread.Sleep(rest);
			}
		}
		return 0;
	}
}
