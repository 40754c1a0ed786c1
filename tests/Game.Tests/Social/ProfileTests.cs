/*
 * Drives the player's profile and the settings window against one test server that the class
 * fixture starts and leaves in the first region. Each test clicks buttons or calls handlers,
 * reading private fields through `field`, and then waits with `runUntil` for the server's answer.
 * All tests share that server, so a name change, a locked profile or a switched setting carries
 * over into the tests that run after it. The ship test returns to the region screen so that later
 * tests start from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests.Utilities;
using Data.Settings;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Profile;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The player's profile opened from the stats panel against the server stand-in.</summary>
	public class ProfileTests : IClassFixture<ProfileTests.Start>
	{
		/// <summary>
		/// The class fixture: xUnit builds it once before the class's tests and disposes of it
		/// after the last one.
		/// </summary>
		public class Start : IDisposable
		{
			// player 2002 shows a ship but no defence team
			public readonly ServerStart server = ServerStart.withWorldParts(
				"{\"profiles\": {\"2002\": {\"tech_tree\": {\"ship_name\": \"brigantine\", \"ident\": \"brigantine\", \"buffs\": {}}}}}");
			/// <summary>
			/// Checked in the test class's constructor, so every test fails with a plain assertion
			/// if the start never reached the region.
			/// </summary>
			public readonly bool inRegion;

			public Start()
			{
				inRegion = server.toFirstRegion();
			}

			public void Dispose()
			{
				server.Dispose();
			}
		}

		private readonly Start _start;

		public ProfileTests(Start start)
		{
			_start = start;
			Assert.True(start.inRegion);
		}

		[Fact]
		public void the_profile_button_opens_the_players_profile_with_name_level_and_rating()
		{
			ProfileWindow window = openProfile();
			string name = _start.server.ioc.getClass<IPlayerState>().state.nickname;
			// The nickname is read from the player state rather than written out, because the
			// rename test may already have changed it.
			Assert.True(_start.server.runUntil(() => field<Text>(window, "_profileName").text == name));
			Assert.Equal("7", field<Text>(window, "_level").text);
			Assert.Equal("340", field<TMPro.TextMeshProUGUI>(window, "_score").text);
			window.close(true);
		}

		[Fact]
		public void a_name_change_is_kept_by_the_server_and_shown_in_the_profile_opened_again()
		{
			bool done = false;
			string error = null;
			// The model answers through either callback, and the wait ends on either one, so a
			// server error fails at `Assert.Null` instead of timing out.
			_start.server.ioc.getClass<IProfileModel>().setNickname("Long John", () => done = true, e => error = e);
			Assert.True(_start.server.runUntil(() => done || error != null));
			Assert.Null(error);
			Assert.Equal("Long John", _start.server.ioc.getClass<IPlayerState>().state.nickname);

			ProfileWindow window = openProfile();
			Assert.True(_start.server.runUntil(() => field<Text>(window, "_profileName").text == "Long John"));
			window.close(true);
		}

		[Fact]
		public void another_players_profile_shows_his_pvp_chart_and_a_locked_one_does_not_open()
		{
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			// as a player's row (ProfileView) opens his profile
			global::Core.IoCUtility.instantiateWithDependencies<ProfilePresenter>(_start.server.ioc, "2002");
			Assert.True(_start.server.runUntil(() => gui.currentWindow is ProfileWindow window && field<Text>(window, "_profileName").text == "Calico Jack"));
			ProfileWindow profile = (ProfileWindow) gui.currentWindow;

			profile.filterChange(Tab.PvP);
			List<ChartPart> parts = field<List<ChartPart>>(field<ProfileChart>(profile, "_chart"), "_parts");
			Assert.Equal(new[] { "pvp_pvpbuilding", "pvp_tour", "pvp_pvpship" }, parts.Select(part => part.data.name));
			// The chart's shares come in the same order as the names above, and they add up to
			// one: 0.5 + 0.3 + 0.2.
			Assert.Equal(new[] { 0.5f, 0.3f, 0.2f }, parts.Select(part => part.data.value));
			profile.close(true);

			// a locked profile: the window closes with its message
			global::Core.IoCUtility.instantiateWithDependencies<ProfilePresenter>(_start.server.ioc, "2003");
			Assert.True(_start.server.runUntil(() => gui.currentWindow is MessageBoxWindow));
			// The message box alone is not enough, so this also checks that no profile window was
			// left shown.
			Assert.Empty(gui.getAllWindows<ProfileWindow>().Where(window => window.isShowed));
			gui.currentWindow.close(true);
		}

		[Fact]
		public void another_players_ship_opens_from_his_profile_though_he_has_no_defence_team()
		{
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			ProfilePresenter presenter = global::Core.IoCUtility.instantiateWithDependencies<ProfilePresenter>(_start.server.ioc, "2002");
			Assert.True(_start.server.runUntil(() => gui.currentWindow is ProfileWindow window && field<Text>(window, "_profileName").text == "Calico Jack"));

			// the ship button's click (headless the window's filling stops at its progress art, before the button shows)
			typeof(ProfilePresenter).GetMethod("onLookAtShip", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(presenter, null);
			Assert.True(_start.server.runUntil(() => gui.currentScreen is TechTreeScreen screen && screen.isReady));
			// This is the ident that the fixture's world part gives player 2002.
			Assert.Equal("brigantine", ((TechTreeScreen) gui.currentScreen).techTree.ident);

			// Windows are closed one at a time with a frame between them, so the manager can move
			// `currentWindow` on to the next one.
			while (gui.currentWindow != null)
			{
				gui.currentWindow.close(true, false);
				UnityEngine.Engine.frame();
			}
			gui.openPreviousScreen();
			Assert.True(_start.server.runUntil(() => gui.currentScreen != null && gui.currentScreen.name == ServerStart.FirstRegion && gui.currentScreen.isReady));
		}

		[Fact]
		public void the_settings_window_switches_the_music_and_keeps_it_when_applied()
		{
			IGameSettings settings = _start.server.ioc.getClass<IGameSettings>();
			// The value is read first, so the test holds whichever way the switch leaves it for
			// the next run.
			bool music = settings.settings.music_enabled;
			SettingsWindow window = switchInSettings("music_enabled");
			Assert.Equal(music, settings.settings.music_enabled); // not before it is applied
			field<Button>(window, "_applyButton").onClick.Invoke();

			// The switched value is not set back, so it stays with the shared server.
			Assert.Equal(!music, settings.settings.music_enabled);
		}

		[Fact]
		public void the_settings_window_locks_the_players_profile_and_the_server_keeps_it()
		{
			IPlayerState player = _start.server.ioc.getClass<IPlayerState>();
			// The test waits for any change from the value read here, so it passes whether the
			// profile starts locked or unlocked.
			bool locked = player.profile.locked;
			field<Button>(switchInSettings("profile_visibility"), "_applyButton").onClick.Invoke();
			Assert.True(_start.server.runUntil(() => player.profile.locked != locked));
		}

		// Opens the settings window and switches the toggle of that name
		private SettingsWindow switchInSettings(string name)
		{
			// The presenter opens the window by itself.
			global::Core.IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(_start.server.ioc);
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			Assert.True(_start.server.runUntil(() => gui.currentWindow is SettingsWindow));
			SettingsWindow window = (SettingsWindow) gui.currentWindow;
			// Passing true includes inactive toggles, and `First` throws if no toggle has that
			// name.
			SettingsToggle toggle = field<UnityEngine.RectTransform>(window, "_content").GetComponentsInChildren<SettingsToggle>(true)
				.First(item => item.parameters.name == name);
			field<Button>(toggle, "_switch").onClick.Invoke();
			return window;
		}

		private ProfileWindow openProfile()
		{
			// This finds the stats panel already in the region's scene, and its profile button is
			// clicked as a player would click it.
			StatsPanel panel = UnityEngine.Object.FindObjectOfType<StatsPanel>();
			field<Button>(panel, "_profileButton").onClick.Invoke();
			IGUIManager gui = _start.server.ioc.getClass<IGUIManager>();
			Assert.True(_start.server.runUntil(() => gui.currentWindow is ProfileWindow));
			return (ProfileWindow) gui.currentWindow;
		}
	}
}
