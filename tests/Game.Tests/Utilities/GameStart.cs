using Core;
using Data;
using GameGUI;
using GameGUI.Animations;
using Platform;
using Platform.Storage;
using UnityEngine;

namespace Game.Tests.Utilities
{
	/// <summary>The start, plus the CoreServices/GuiServices registrations these jobs need (both initializers are left out of the build).</summary>
	public static class GameStart
	{
		public static IIoC run()
		{
			Engine.start(typeof(TheGame).Assembly);
			IIoC ioc = TheGame.ioc;
			ioc.register<IHomeThreadHelper, HomeThread>();
			ioc.register<IStorage, ResourceLoader>();
			ioc.register<IWritableStorage, WritableStorage>();
			ioc.register<IPlatformStuff, PlatformStuff>();
			ioc.register<ILog>(new LogFactory());
			ioc.register<IJsonToDictionary, JsonToDictionary>();
			ioc.register<IScheduler, GameScheduler>();
			ioc.register<ITimer, GameTimer>();
			ioc.register<ILocalization, Localization>();
			ioc.register<IGUIAnimation, GUIAnimation>();
			ioc.register<IGUITimer, GUITimer>();
			Engine.frame();
			return ioc;
		}
	}
}
