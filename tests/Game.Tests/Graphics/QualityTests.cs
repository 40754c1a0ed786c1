/*
 * Checks the graphics quality that a start chooses and applies. One test starts with no saved
 * settings and expects Low: Unity's "Low" level, no post-processing, the 2x2 downsample, 30 fps,
 * and Low written to the game settings. The other switches the settings window's quality toggle to
 * High, applies it, waits for the game to restart and checks High's settings. Both build their
 * start through freshStart, which deletes saved settings first, and Dispose deletes them again
 * after each test so a later start also chooses its quality itself.
 */
using System.Linq;
using Core;
using Data.Settings;
using Game.Tests.Utilities;
using GameGraphics;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Graphics
{
	/// <summary>The graphics quality that Bootstrap's QualityManager chooses and applies at each start.</summary>
	public class QualityTests : System.IDisposable
	{
		// a fresh install: no saved game settings, so the start chooses the quality itself
		private static ServerStart freshStart()
		{
			// This runs before the ServerStart is built, so that the start finds no saved
			// settings.
			ServerStart.deleteSavedSettings();
			ServerStart start = new ServerStart();
			Assert.True(start.toFirstRegion());
			return start;
		}

		// the later starts of the tests choose their quality again
		public void Dispose()
		{
			ServerStart.deleteSavedSettings();
		}

		/// <summary>
		/// Reads Unity's current quality index and returns its entry in the project's quality
		/// names, so tests compare names such as "Low" instead of indices.
		/// </summary>
		private static string unityLevel()
		{
			return QualitySettings.names[QualitySettings.GetQualityLevel()];
		}

		[Fact]
		public void a_first_start_on_a_device_without_a_rating_runs_at_low_quality_with_lows_settings_and_keeps_the_choice()
		{
			using (ServerStart start = freshStart())
			{
				IQualityManager quality = start.ioc.getClass<IQualityManager>();
				// With no rating for the device, the choice is Low, and its preset is then checked
				// field by field, together with Unity's frame-rate cap.
				Assert.Equal(Quality.Low, quality.quality);
				Assert.Equal("Low", unityLevel());
				Assert.False(quality.settings.CurrentSettings.PostProcessEnabled);
				Assert.Equal(GraphicsSettings.GeneralDownsample.Downsample2x2, quality.settings.CurrentSettings.GeneralDownsample);
				Assert.Equal(30, Application.targetFrameRate);

				// created and graphics_quality show that the automatic choice was saved as a game
				// setting.
				IGameSettings settings = start.ioc.getClass<IGameSettings>();
				Assert.True(settings.created);
				Assert.Equal(Quality.Low, settings.settings.graphics_quality);
			}
		}

		[Fact]
		public void choosing_high_quality_in_the_settings_restarts_the_game_which_applies_highs_settings()
		{
			using (ServerStart start = freshStart())
			{
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				start.runUntil(() => false, 1); // the region's first window (the tutorial's message) opens first
				IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(start.ioc);
				Assert.True(start.runUntil(() => gui.currentWindow is SettingsWindow, 5));
				SettingsWindow window = (SettingsWindow) gui.currentWindow;
				SettingsToggle toggle = Object.FindObjectsOfType<SettingsToggle>().Single(item => item.name == "graphics_quality");
				// Each click on the toggle's private _switch button changes currentIndex. The loop
				// stops when the index equals the High enum value, so it relies on the toggle's
				// indices following the Quality enum.
				while (toggle.currentIndex != (int) Quality.High)
					field<Button>(toggle, "_switch").onClick.Invoke();
				start.runUntil(() => false, 1); // a close within half a second of the opening is ignored (GUIDialog._safeTimer)
				field<Button>(window, "_applyButton").onClick.Invoke();

				IQualityManager quality = start.ioc.getClass<IQualityManager>();
				// Applying a different quality restarts the game. The player state first drops to
				// not inited, and toFirstRegion then waits for the new start. The quality manager
				// resolved above is read after that restart.
				Assert.True(start.runUntil(() => !start.ioc.getClass<IPlayerState>().inited));
				Assert.True(start.toFirstRegion());
				Assert.Equal(Quality.High, quality.quality);
				Assert.Equal("High", unityLevel());
				Assert.Equal(GraphicsSettings.TargetFps.Fps60, quality.settings.CurrentSettings.GeneralTargetFps);
				Assert.Equal(GraphicsSettings.GeneralDownsample.Native, quality.settings.CurrentSettings.GeneralDownsample);
				Assert.True(quality.settings.CurrentSettings.PostProcessEnabled);
			}
		}
	}
}
