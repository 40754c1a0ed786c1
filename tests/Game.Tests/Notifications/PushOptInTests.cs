using System.IO;
using System.Linq;
using Data.GameObjects;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Notifications
{
	/// <summary>The quest action show_push_window asks the player for push notifications: accepting registers them, declining turns them off.</summary>
	public class PushOptInTests : System.IDisposable
	{
		// the choice is saved in the game settings: the later starts ask again
		public void Dispose()
		{
			ServerStart.deleteSavedSettings();
		}

		[Fact]
		public void the_push_window_of_a_quest_node_registers_the_notifications_on_accept_and_turns_them_off_on_decline()
		{
			// Cleared before the start as well, so no saved choice is read and
			// pushNotificationAvailability starts as null (checked below).
			ServerStart.deleteSavedSettings();
			using ServerStart start = ServerStart.withActiveQuest("push_optin", "accept", "decline");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			IGameController game = start.ioc.getClass<IGameController>();
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			Assert.True(start.toFirstRegion());
			System.Func<string, MessageBoxWindow> window = text => gui.getAllWindows<MessageBoxWindow>().FirstOrDefault(w => w.descriptionLabel.text.Contains(text));
			System.Func<string[]> pluginCalls = () =>
			{
				// The list is read and cleared only under this lock, the same one the clears below
				// take.
				lock (AndroidJavaObject.calls)
					return AndroidJavaObject.calls.Where(c => c.className == "com.pirates.LocalNotifications.LocalNotification").Select(c => c.methodName).ToArray();
			};

			// The accept node and the decline node each open their own window, and both are open
			// at once.
			Assert.True(start.runUntil(() => window("accept_me") != null && window("decline_me") != null));
			Assert.Null(game.pushNotificationAvailability);
			// runUntil(() => false, 1) can never succeed, so it simply lets the full time pass.
			start.runUntil(() => false, 1); // a click within half a second of the opening is ignored (safeTimer)
			// Cleared so that only the plugin calls made by the click are compared.
			lock (AndroidJavaObject.calls)
				AndroidJavaObject.calls.Clear();
			window("accept_me").okButton.onClick.Invoke();
			// The setting changes on the click itself, before the quest node's answer.
			Assert.True(game.pushNotificationAvailability);
			// the action registers and so does the setter: each reads the plugin's tray
			Assert.Equal(new[] { "GetActiveNotifications", "GetActiveNotifications" }, pluginCalls());
			// The node's flag, quest id + "_" + node id + "_passed", shows that it finished.
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("push_optin_accept_passed")));

			lock (AndroidJavaObject.calls)
				AndroidJavaObject.calls.Clear();
			// The decline window found above is still open after the accept.
			window("decline_me").cancelButton.onClick.Invoke();
			Assert.False(game.pushNotificationAvailability);
			// Declining only cancels the alarms: nothing reads the tray.
			Assert.Equal(new[] { "CancelAllAlarms" }, pluginCalls());
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("push_optin_decline_passed")));
			// Spaces are stripped so the check holds however the settings file is spaced.
			Assert.Contains("\"pushNotifications\":false", File.ReadAllText(ServerStart.savedSettings).Replace(" ", ""));
		}
	}
}
