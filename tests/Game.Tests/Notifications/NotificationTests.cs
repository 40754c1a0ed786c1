/*
 * NotificationsStart runs one ServerStart to the first region and keeps its Unity log lines.
 * NotificationTests share that start and check four things: badges in IGUINotificationAggregator,
 * the pop-up queue after a ship upgrade, the order of the analytics start-ups, and the calls to
 * the Android notifications plugin. Badge and window state carries over between tests, so a test
 * that adds a listener removes it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Notification;
using GameGUI.Windows.HeroTask;
using GameGUI.Windows.TechTree;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Notifications
{
	public sealed class NotificationsStart : IDisposable
	{
		public NotificationsStart()
		{
			start = new ServerStart();
			Application.logMessageReceived += (message, stack, type) => { lock (log) log.Add(message); };
			if (!start.toFirstRegion())
				throw new InvalidOperationException("the start did not reach the first region");
		}

		public ServerStart start { get; private set; }

		// the log of the start, from its first frame
		public readonly List<string> log = new List<string>();

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>Red-dot badges kept by GUINotificationAggregator from the player's state, and local notifications on the Android stand-in.</summary>
	public class NotificationTests : IClassFixture<NotificationsStart>
	{
		private readonly NotificationsStart _game;
		private readonly ServerStart _start;
		private readonly IGUINotificationAggregator _badges;

		public NotificationTests(NotificationsStart game)
		{
			_game = game;
			_start = game.start;
			_badges = _start.ioc.getClass<IGUINotificationAggregator>();
		}

		[Fact]
		public void an_open_hero_task_shows_a_badge_that_the_servers_start_of_the_task_removes_and_opening_the_task_list_clears()
		{
			// The task badges come from the player's state after the start, so they are polled for
			// rather than read at once.
			Assert.True(_start.runUntil(() => _badges.notificationsForType(NotificationType.HeroTaskNew).Contains("scout_the_bay"), 5));
			Assert.Contains("guard_the_ship", _badges.notificationsForType(NotificationType.HeroTaskNew));

			_start.ioc.getClass<IHeroTasksModel>().start("scout_the_bay", new List<string> { "gunner" });
			// The badge goes once the server has started the task with gunner; the other open task
			// keeps its own badge.
			Assert.True(_start.runUntil(() => !_badges.notificationsForType(NotificationType.HeroTaskNew).Contains("scout_the_bay")));
			Assert.Contains("guard_the_ship", _badges.notificationsForType(NotificationType.HeroTaskNew));

			// Instantiating the presenter opens the task list window at once, as the next line
			// checks.
			IoCHelper.instantiate<HeroTasksPresenter>();
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Assert.IsType<HeroTasksListWindow>(gui.currentWindow);
			_start.runUntil(() => false, 1); // a close within half a second of the opening is ignored (GUIDialog._safeTimer)
			gui.currentWindow.close();

			// Closing the list clears the badges of every open task, guard_the_ship included.
			Assert.True(_start.runUntil(() => _badges.notificationsForType(NotificationType.HeroTaskNew).Count == 0, 5));
			Assert.False(gui.currentWindow is HeroTasksListWindow);
		}

		[Fact]
		public void a_second_faction_event_reward_added_to_the_badges_updates_the_badge_that_counts_them()
		{
			int shown = -1;
			NotifiableFiltering badge = new GameObject("faction_reward_badge").AddComponent<NotifiableFiltering>();
			// The filter only records how many notifications it receives; shown ends at 2 after
			// "1" and then "2", so each add keeps the earlier entries.
			badge.filter = notifications => { shown = notifications.count(); return null; };
			_badges.addNotifiable(badge, NotificationType.FactionEventReward);

			_badges.notificationsForTypeAdd(NotificationType.FactionEventReward, new List<string> { "1" });
			_badges.notificationsForTypeAdd(NotificationType.FactionEventReward, new List<string> { "2" });

			Assert.Equal(2, shown);
			// Removed so that later tests' changes to the shared aggregator do not reach this
			// badge.
			_badges.removeNotifiable(badge);
		}

		[Fact]
		public void a_finished_cabin_upgrade_raises_the_ship_badge_and_a_pop_up_whose_tap_opens_the_ship()
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			TechTreeScreen.openPlayerShip();
			// openUpgradeBuff needs the tech tree screen to be current and ready.
			Assert.True(_start.runUntil(() => gui.currentScreen is TechTreeScreen && gui.currentScreen.isReady));
			((TechTreeScreen) gui.currentScreen).openUpgradeBuff("hero_hp");
			ShipUpgradeWindow window = gui.getAllWindows<ShipUpgradeWindow>().Last();
			_start.runUntil(() => false, 1);
			// The button's onClick is invoked directly, as a click would.
			field<PayElement>(window, "upgrade").button.onClick.Invoke();
			Assert.True(_start.runUntil(() => player.state.tech_tree.updating_buff != null));
			PayElement skip = field<PayElement>(window, "skipUpgrade");
			// The skip price must show a premium cost before the skip is pressed, which finishes
			// the upgrade at once.
			Assert.True(_start.runUntil(() => skip.required != null && skip.required.premium > 0));
			skip.button.onClick.Invoke();

			Assert.True(_start.runUntil(() => _badges.notificationsForType(NotificationType.ShipUpgrade).Contains("shipUpgrade")));
			// Closing the window and going back to the region gives the pop-ups the idle moment
			// they wait for.
			window.close(true, false);
			gui.openPreviousScreen();
			NotificationQueueItem popUp = null;
			// the pop-ups wait for an idle moment (the region's windows closed) and come one at a time: first the quest that
			// the upgrade advanced, then, at the end of its showing animation (an animation event), the ship's
			Assert.True(_start.runUntil(() =>
			{
				if (gui.currentScreen == null || gui.currentScreen.name != ServerStart.FirstRegion)
					return false;
				if (gui.currentWindow != null)
					gui.currentWindow.close();
				popUp = GUICanvasGlobalContainer.instance.notificationQueue.GetComponentsInChildren<NotificationQueueItem>().FirstOrDefault();
				return popUp != null;
			}));
			Assert.Equal(NotificationQueueItemData.Type.Quest, field<NotificationQueueItemData.Type>(popUp, "_type"));
			// fireShown is private and invoked by reflection; it does what the animation event
			// would, letting the queue move on to the ship's pop-up.
			typeof(NotificationQueueItem).GetMethod("fireShown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(popUp, null);
			Assert.True(_start.runUntil(() => (popUp = GUICanvasGlobalContainer.instance.notificationQueue.GetComponentsInChildren<NotificationQueueItem>()
				.FirstOrDefault(item => field<NotificationQueueItemData.Type>(item, "_type") == NotificationQueueItemData.Type.TechTreeBuffUpdated)) != null));
			// A null event is enough for the tap, which must open the tech tree screen.
			popUp.OnPointerClick(null);
			Assert.True(_start.runUntil(() => gui.currentScreen is TechTreeScreen));
		}

		[Fact]
		public void the_start_initialises_appsflyer_facebook_firebase_and_unity_analytics_in_turn_before_the_bootstrap_screen()
		{
			string[] steps = { "!!! Init Appsflyer !!!", "!!! Init FB !!!", "!!! Init Firebase !!!", "!!! Init UnityAnalytics !!!", "!!! Open bootstrap!!!" };
			List<string> log;
			lock (_game.log)
				log = new List<string>(_game.log);

			// Where keeps only these five lines in log order, so Equal requires each of them
			// exactly once and in this order.
			Assert.Equal(steps, log.Where(steps.Contains));
		}

		[Fact]
		public void turning_push_off_in_the_settings_cancels_all_alarms_of_the_android_plugin_and_turning_it_on_reads_the_tray()
		{
			IGameController game = _start.ioc.getClass<IGameController>();
			// Cleared under the lock so that only the calls made by the two toggles below are
			// counted.
			lock (AndroidJavaObject.calls)
				AndroidJavaObject.calls.Clear();

			game.pushNotificationAvailability = false;
			game.pushNotificationAvailability = true;

			List<AndroidJavaCall> calls;
			lock (AndroidJavaObject.calls)
				calls = AndroidJavaObject.calls.Where(c => c.className == "com.pirates.LocalNotifications.LocalNotification").ToList();
			// Turning push off calls CancelAllAlarms and turning it back on calls
			// GetActiveNotifications, both as static calls on the plugin's class.
			Assert.Equal(new[] { "CancelAllAlarms", "GetActiveNotifications" }, calls.Select(c => c.methodName));
			Assert.True(calls.All(c => c.isStatic));
			// The setting is a nullable bool and must read true after the second toggle.
			Assert.True(game.pushNotificationAvailability.Value);
		}
	}
}
