using Core;
using Data;
using GameGUI;
using GameGUI.Animations;
using Platform;
using Platform.Storage;
using UnityEngine;

namespace Game.Tests.Utilities
{
	/// <summary>The start, plus the two GuiServices registrations these jobs need (GuiServices is left out of the build until GUIManager compiles).</summary>
	public static class GameStart
	{
		public static IIoC run()
		{
			Engine.start(typeof(TheGame).Assembly);
			IIoC ioc = TheGame.ioc;
			ioc.register<IGUIAnimation, GUIAnimation>();
			ioc.register<IGUITimer, GUITimer>();
			Engine.frame();
			return ioc;
		}
	}
}
