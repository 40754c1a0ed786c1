/*
 * Each test's constructor starts the engine on TheGame's assembly and keeps every error-level log
 * message in _errors. The tests then check outcomes in two ways: by state they can read back, and
 * by searching _errors for the text of a failed lookup. Engine.frame advances one frame, and
 * Engine.runUntil advances frames until a condition holds.
 */
using System.Collections.Generic;
using Core;
using Data.Settings;
using GameGUI.ScreenManagement;
using UnityEngine;
using Xunit;

namespace Game.Tests.Core
{
	/// <summary>
	/// The core services as the start registers them: the screen manager's first screen, the event dispatcher, the settings reader.
	/// </summary>
	public class ServicesTests
	{
		private readonly List<string> _errors = new List<string>();

		public ServicesTests()
		{
			Engine.start(typeof(TheGame).Assembly);
			// Only LogType.Error messages are kept, so the Contains checks on _errors pass only if
			// the failure is logged as an error.
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type == LogType.Error)
				{
					_errors.Add(message);
				}
			};
		}

		[Fact]
		public void the_screen_manager_built_by_its_factory_pushes_bootstrap_whose_scene_holds_bootstrap()
		{
			IScreenManager screens = TheGame.ioc.getClass<IScreenManager>();

			screens.pushScreen("bootstrap");
			Assert.True(Engine.runUntil(() => Object.FindObjectOfType<Bootstrap>() != null, 30));
			Assert.Equal("bootstrap", screens.currentScreen.logicScene);

			// An unknown scene name is logged as an error, not thrown, and the current screen
			// stays bootstrap.
			screens.pushScreen("no_such_screen");
			Assert.Contains(_errors, error => error.Contains("Can't find settings for scene no_such_screen"));
			Assert.Equal("bootstrap", screens.currentScreen.logicScene);
		}

		[Fact]
		public void the_event_dispatcher_delivers_an_event_on_the_next_frame_or_at_once_until_the_listener_is_disposed()
		{
			IEventDispatcher dispatcher = TheGame.ioc.getClass<IEventDispatcher>();
			List<object> received = new List<object>();
			System.IDisposable listener = dispatcher.addEventListener("ping", received.Add);

			// executeEvent is queued for the next frame, while executeEventImmediately is
			// delivered during the call. So right after both calls only 2 has arrived, and after
			// one frame the list is [2, 1].
			dispatcher.executeEvent("ping", 1);
			dispatcher.executeEventImmediately("ping", 2);
			Assert.Equal(new object[] { 2 }, received);
			Engine.frame();
			Assert.Equal(new object[] { 2, 1 }, received);

			// Disposing the listener detaches it, so even an immediate event (3) no longer arrives
			// and the count stays 2.
			listener.Dispose();
			dispatcher.executeEventImmediately("ping", 3);
			Assert.Equal(2, received.Count);
		}

		[Fact]
		public void the_home_thread_forwards_suspend_resume_and_quit_to_the_application_behaviour()
		{
			Platform.App.IApplicationBehaviour application = TheGame.ioc.getClass<Platform.App.IApplicationBehaviour>();
			List<string> events = new List<string>();
			application.onSuspend += () => events.Add("suspend");
			application.onResume += () => events.Add("resume");
			application.onQuit += () => events.Add("quit");
			Engine.frame();

			Engine.pause(true);
			Engine.pause(false);
			Application.Quit();

			// All three handlers have run, in order, by the time the synchronous calls return.
			Assert.Equal(new[] { "suspend", "resume", "quit" }, events);
		}

		[Fact]
		public void settings_come_from_the_resources_files_and_keep_defaults_for_missing_keys()
		{
			ISettings settings = TheGame.ioc.getClass<ISettings>();

			Assert.Equal("local", settings.serverConfigurationName);
			Assert.StartsWith("http://127.0.0.1:", settings.serverConfiguration.lobbyServer);
			Assert.Contains(settings.sceneMap.map["start"], scene => scene.scene == "bootstrap");

			// service_settings has no values for these LocalSettings keys, so they keep their
			// defaults: null and 0.
			LocalSettings partial = settings.readSettings<LocalSettings>("service_settings");
			Assert.Null(partial.clientVersion);
			Assert.Equal(0, partial.resourcesRetryCount);

			// A missing file still yields an object, with an error logged that names the file.
			Assert.NotNull(settings.readSettings<ServiceSettings>("no_such_file"));
			Assert.Contains(_errors, error => error.Contains("no_such_file"));
		}
	}
}
