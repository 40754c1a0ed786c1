/*
 * Helpers for notification badges. A table maps global lock flags to the notification kinds they
 * cover, and count gives the number of distinct ids across all kinds. updatedWidget creates,
 * updates, shows or hides a badge widget held by the caller. The GameObject extensions attach and
 * initialize Notifiable or NotifiableTarget components with the default or a given container name.
 */
using System;
using System.Collections.Generic;
using Core;

using Game.Quest;
using GameGUI.Windows;
using Platform;
using UnityEngine;



namespace GameGUI.Notification
{
	public static class NotificationUtils
	{
		public static readonly Dictionary<GlobalFlags, List<NotificationType>> NotificationLock = new Dictionary<GlobalFlags, List<NotificationType>> {
			 { GlobalFlags.pvp_tournaments_lock, new List<NotificationType> { NotificationType.TournamentNew, NotificationType.TournamentFinished }},
			 { GlobalFlags.quests_lock, new List<NotificationType> { NotificationType.QuestFinished, NotificationType.QuestNew }},
			 { GlobalFlags.achievements_lock, new List<NotificationType> { NotificationType.AchievementFinished }},
			 { GlobalFlags.hero_tasks_lock, new List<NotificationType> { NotificationType.HeroTaskNew, NotificationType.HeroTaskClaim }},
		};
		
		/// <summary>
		/// Counts distinct ids across all kinds and skips null lists; a null dictionary gives 0.
		/// For example, {A: [x, y], B: [y, z]} gives 3 because y is counted once.
		/// </summary>
		public static int count(this Dictionary<NotificationType, List<string>> notifications)
		{
			if (notifications == null)
			{
				return 0;
			}

			var result = new List<string>();
			foreach (var keyValuePair in notifications)
			{
				var value = keyValuePair.Value;
				if (value == null)
				{
					continue;
				}
				
				foreach (var s in value)
				{
					if (result.Contains(s))
					{
						continue;
					}
					
					result.Add(s);
				}
			}
			
			return result.Count;
		}
		
		/// <summary>
		/// current is passed by ref, so a widget created here is stored back in the caller's field
		/// and reused on the next call. With show false an existing widget is hidden and nothing is
		/// created. With show true, text is converted with ToString, so it must not be null.
		/// </summary>
		public static void updatedWidget(ref NotificationWidget current, bool show, Transform parent, object text, Action<NotificationWidget> onWidgetCreated = null)
		{
			if (!show)
			{
				if (current != null)
				{
					current.hide();
				}
				return;
			}

			if (current == null)
			{
				current = TheGame.ioc.getClass<IGUILoader>().loadWidget<NotificationWidget>();
				if (onWidgetCreated != null) onWidgetCreated(current);
			}
			
			current.update(text.ToString());
			// A missing parent is logged and the widget goes to SceneUtils.disableDestroy instead
			// of being shown; current still refers to it.
			if (parent == null)
			{
				TheGame.ioc.getClass<ILog>().LogError("NotificationUtils", "target for notification widget doesn't exist! Waiting for fix");
				SceneUtils.disableDestroy(current);
				return;
			}
			
			current.show(parent);
		}
		
		public static void notifyMeAbout(this GameObject self, params NotificationType[] types)
		{
			// With no types, no Notifiable component is added.
			if (types == null || types.Length == 0)
			{
				return;
			}
			var notifiable = self.getOrAddComponent<Notifiable>();
			notifiable.init("NotificationContainer", true, types);
		}
		
		/// <summary>
		/// Same as notifyMeAbout, except that init receives false as its second argument.
		/// </summary>
		public static void notifyMeAboutNoCount(this GameObject self, params NotificationType[] types)
		{
			if (types == null || types.Length == 0)
			{
				return;
			}
			var notifiable = self.getOrAddComponent<Notifiable>();
			notifiable.init("NotificationContainer", false, types);
		}
		
		public static NotifiableTarget notifyAboutMe(this GameObject self, string notificationId, params NotificationType[] types)
		{
			return notifyAboutMe(self, notificationId, "NotificationContainer", types);
		}
		
		public static NotifiableTarget notifyAboutMe(this GameObject self, string notificationId, string notificationContainerName, params NotificationType[] types)
		{
			// Unlike the helpers above, this one does not check for empty types. The target is
			// initialized twice: once with the container name and types, then with the id.
			var target = self.getOrAddComponent<NotifiableTarget>();
			target.init(notificationContainerName, false, types);
			target.init(notificationId);
			return target;
		}
	}
}
