/*
 * Exercises the GUI manager's window stack, its dialog queue, the Escape key and the screen stack
 * on one game started at its first region. RegionStart is an xUnit class fixture, so its
 * ServerStart is shared by every test in WindowStackTests and disposed after them all. Each test's
 * constructor first closes the windows and asserts that none is current. Most tests open the
 * settings window through its presenter, open message boxes over it and close them with buttons or
 * Escape. Each time they wait for a window's safeTimer, because clicks right after a window opens
 * are ignored.
 */
using System;
using System.Linq;
using System.Reflection;
using Core;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Panels.Transition;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Gui
{
	/// <summary>The game at its first region, its windows closed before each test.</summary>
	public sealed class RegionStart : IDisposable
	{
		/// <summary>
		/// A failed start fails the fixture and so every test of the class.
		/// </summary>
		public RegionStart()
		{
			start = new ServerStart();
			Assert.True(start.toFirstRegion());
			gui = start.ioc.getClass<IGUIManager>();
		}

		public ServerStart start { get; private set; }

		public IGUIManager gui { get; private set; }

		// the open windows and those that open at the idle moment that follows (the current offer...)
		public void closeWindows()
		{
			start.closeWindows();
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>Windows and screens through the GUI manager: the window stack, queued dialogs, the back button.</summary>
	public class WindowStackTests : IClassFixture<RegionStart>
	{
		private readonly RegionStart _region;
		private readonly IGUIManager _gui;

		public WindowStackTests(RegionStart region)
		{
			_region = region;
			_gui = region.gui;
			_region.closeWindows();
			Assert.Null(_gui.currentWindow);
		}

		[Fact]
		public void a_second_window_opens_over_the_first_hides_it_and_closing_it_shows_the_first_again()
		{
			SettingsWindow settings = openSettings();
			// The size is 1 because the constructor left the stack empty.
			Assert.Equal(1, _gui.currentWindowStackSize);

			MessageBoxWindow.showMessage("dialog/message/description/event_not_found");
			Assert.True(_region.start.runUntil(() => _gui.currentWindow is MessageBoxWindow, 5));
			MessageBoxWindow box = (MessageBoxWindow) _gui.currentWindow;
			// The box is pushed over the settings window, and settings is hidden (isShowed false)
			// rather than closed.
			Assert.Equal(2, _gui.currentWindowStackSize);
			Assert.False(settings.isShowed);

			// Waits for the safe timer before pressing OK, since an earlier click would be
			// ignored.
			Assert.True(_region.start.runUntil(() => box.safeTimer.isSafe, 5));
			box.okButton.onClick.Invoke();

			Assert.True(_region.start.runUntil(() => !box.isActive, 5));
			Assert.Same(settings, _gui.currentWindow);
			Assert.Equal(1, _gui.currentWindowStackSize);
			Assert.True(settings.isShowed);
		}

		[Fact]
		public void a_dialog_enqueued_while_a_window_is_open_opens_once_that_window_closes()
		{
			SettingsWindow settings = openSettings();
			// A dialog enqueued while a window is open does not open: after a frame, settings is
			// still current.
			_gui.enqueueDialog(() => MessageBoxWindow.showMessage("dialog/message/description/event_not_found"));
			Engine.frame();
			Assert.Same(settings, _gui.currentWindow);

			Assert.True(_region.start.runUntil(() => settings.safeTimer.isSafe, 5));
			settings.close();

			Assert.True(_region.start.runUntil(() => _gui.currentWindow is MessageBoxWindow, 5));
			// A stack size of 1 shows that the queued box took the place of the closed settings
			// window instead of being stacked over it.
			Assert.Equal(1, _gui.currentWindowStackSize);
		}

		[Fact]
		public void the_back_button_cancels_the_message_box_on_top_and_then_closes_the_window_under_it()
		{
			SettingsWindow settings = openSettings();
			bool cancelled = false;
			// The third argument is the cancel callback. Escape on a box that has a cancel path
			// calls it and closes the box.
			MessageBoxWindow.showMessage("dialog/message/description/event_not_found", () => { }, () => cancelled = true);
			Assert.True(_region.start.runUntil(() => _gui.currentWindow is MessageBoxWindow, 5));
			MessageBoxWindow box = (MessageBoxWindow) _gui.currentWindow;

			Assert.True(_region.start.runUntil(() => box.safeTimer.isSafe, 5));
			backButton();
			Assert.True(_region.start.runUntil(() => _gui.currentWindow == settings, 5));
			Assert.True(cancelled);

			Assert.True(_region.start.runUntil(() => settings.safeTimer.isSafe, 5));
			backButton();
			// (a window of the map's idle moment, the current offer..., may come after it)
			Assert.True(_region.start.runUntil(() => !ReferenceEquals(_gui.currentWindow, settings) && !settings.isActive, 5));
		}

		[Fact]
		public void the_back_button_leaves_a_message_box_with_only_an_ok_button_open()
		{
			MessageBoxWindow.showMessage("dialog/message/description/event_not_found");
			Assert.True(_region.start.runUntil(() => _gui.currentWindow is MessageBoxWindow, 5));
			MessageBoxWindow box = (MessageBoxWindow) _gui.currentWindow;
			Assert.True(_region.start.runUntil(() => box.safeTimer.isSafe, 5));

			backButton();
			// Runs a second so that any delayed close would happen before the box is checked to be
			// still open and active.
			_region.start.runUntil(() => false, 1);

			Assert.Same(box, _gui.currentWindow);
			Assert.True(box.isActive);
		}

		[Fact]
		public void the_stats_panel_back_button_leads_from_the_region_to_the_global_map_and_the_previous_screen_back_to_the_region()
		{
			Assert.Equal(ServerStart.FirstRegion, _gui.currentScreen.name);
			StatsPanel panel = UnityEngine.Object.FindObjectOfType<StatsPanel>();

			field<Button>(panel, "backButton").onClick.Invoke();
			Assert.True(_region.start.runUntil(() => _gui.currentScreen != null && _gui.currentScreen.name == "GlobalMapScreen" && _gui.currentScreen.isReady));
			// The region stays under the global map, giving 2 screens, and openPreviousScreen pops
			// back to 1.
			Assert.Equal(2, _gui.screenStackSize);

			_gui.openPreviousScreen();
			Assert.True(_region.start.runUntil(() => _gui.currentScreen != null && _gui.currentScreen.name == ServerStart.FirstRegion && _gui.currentScreen.isReady));
			Assert.Equal(1, _gui.screenStackSize);
		}

		[Fact]
		public void the_bottom_panels_extras_tab_shows_its_buttons_and_the_settings_button_opens_the_settings()
		{
			TransitionPanel panel = SceneObjects.SceneObjectInstance<TransitionPanel>.instance;
			// The panel must be shown before its extras tab is tapped.
			Assert.True(_region.start.runUntil(() => panel.isShowed, 5));

			panel.transform.Find("extras").GetComponent<TransitionButton>().button.onClick.Invoke();
			TransitionSubbutton settings = panel.GetComponentsInChildren<TransitionSubbutton>(true).Single(button => button.name == "settings");
			Assert.True(settings.gameObject.activeInHierarchy);
			settings.button.OnPointerClick(new PointerEventData(null));

			Assert.True(_region.start.runUntil(() => _gui.currentWindow is SettingsWindow, 5));
		}

		// the device's back key, down for a frame
		private void backButton()
		{
			// The key is pressed and one frame is run, so the back key is seen down during that
			// frame.
			Engine.pressKey(KeyCode.Escape);
			Engine.frame();
		}

		private SettingsWindow openSettings()
		{
			IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(_region.start.ioc);
			Assert.True(_region.start.runUntil(() => _gui.currentWindow is SettingsWindow, 5));
			return (SettingsWindow) _gui.currentWindow;
		}
	}
}
