/*
 * Goes from the stats panel's profile button to the profile window, its edit button and then the
 * avatar window. There it picks ava_2 and applies it, then waits for the player's profile avatar
 * to change and for the profile window to return.
 */
using System.Linq;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Profile;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The avatar picked in the profile's avatar window, against the server stand-in.</summary>
	public class ProfileAvatarTests
	{
		[Fact]
		public void an_available_avatar_picked_and_applied_becomes_the_players_avatar()
		{
			// The world part makes ava_2 available to pick.
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"avatar\": {\"available\": {\"ava_2\": 1}}}}"))
			{
				Assert.True(start.toFirstRegion());
				// the prefab's layout: the avatars' group containers lie in the portraits
				ProfileAvatarWindow prefab = UnityEngine.Resources.Load<ProfileAvatarWindow>("GUI/Dialogs/ProfileAvatarWindow");
				field<UnityEngine.Transform>(prefab, "_groupContainerPrefab").SetParent(field<UnityEngine.Transform>(prefab, "_portraits"), false);
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				field<Button>(UnityEngine.Object.FindObjectOfType<StatsPanel>(), "_profileButton").onClick.Invoke();
				Assert.True(start.runUntil(() => gui.currentWindow is ProfileWindow));
				ProfileWindow profile = (ProfileWindow) gui.currentWindow;
				// The edit button is used only once the name has loaded and the window's safeTimer
				// reports safe.
				Assert.True(start.runUntil(() => field<Text>(profile, "_profileName").text == "Captain Flint" && profile.safeTimer.isSafe));

				field<Button>(profile, "_editButton").onClick.Invoke();
				Assert.True(start.runUntil(() => gui.currentWindow is ProfileAvatarWindow));
				ProfileAvatarWindow window = (ProfileAvatarWindow) gui.currentWindow;
				// Before any pick, the window shows the player's current avatar.
				Assert.Equal("ava_1", window.profileAvatarImage);
				ProfileAvatar picked = field<UnityEngine.Transform>(window, "_portraits").GetComponentsInChildren<ProfileAvatar>().First(avatar => avatar.name == "ava_2");
				field<Button>(picked, "_button").onClick.Invoke();
				// The pick changes only the window's profileAvatarImage; the player's avatar
				// changes after apply.
				Assert.Equal("ava_2", window.profileAvatarImage);
				// Apply is clicked only once the window's safeTimer reports safe.
				Assert.True(start.runUntil(() => window.safeTimer.isSafe));
				field<Button>(window, "_applyButton").onClick.Invoke();

				IPlayerState player = start.ioc.getClass<IPlayerState>();
				Assert.True(start.runUntil(() => player.profile.avatar == "ava_2"));
				// Applying returns to the same profile window instance.
				Assert.True(start.runUntil(() => gui.currentWindow == profile));
			}
		}
	}
}
