using Core;
using UnityEngine;

namespace Game.Tests.Utilities
{
	/// <summary>The start, run until the bootstrap scene's Bootstrap.Start has reset the home thread and asked the game controller to connect.</summary>
	public static class GameStart
	{
		public static IIoC run()
		{
			Engine.start(typeof(TheGame).Assembly);
			Engine.runUntil(() => Object.FindObjectOfType<Bootstrap>() != null);
			// One more frame after Bootstrap exists, so its Start has run before the container is
			// handed out.
			Engine.frame();
			return TheGame.ioc;
		}
	}
}
