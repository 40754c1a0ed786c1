/*
 * Badge variant tied to one notification id. It lights when any list of its types contains that
 * id, can move its widget container to another parent, and can ask the aggregator to remove its id
 * from each of its types.
 */
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace GameGUI.Notification
{
	public class NotifiableTarget:Notifiable
	{
		private const string LogTag = "NotifiableTarget";
		public string notificationId { get; private set; }

		public void init(string notificationId)
		{
			// The id is set once; later calls are ignored while it is non-empty.
			if (!string.IsNullOrEmpty (this.notificationId))
			{
				return;
			}

			this.notificationId = notificationId;
		}

		public override void update(Dictionary<NotificationType, List<string>> notifications)
		{
			// Shows "!" with no count, whenever any type's list contains this id.
			var hasNotification = Utils.has (notifications, pair => pair.Value.Contains (notificationId));
			NotificationUtils.updatedWidget(ref _notificationWidget, hasNotification,
				_widgetContainer, "!" , onWidgetCreated);
		}

		public void position(Transform parent, Vector2 anchoredPosition)
		{
			// Until Start has found the container, there is nothing to move.
			if (_widgetContainer == null) 
			{
				return;
			}

			_widgetContainer.transform.SetParent (parent);
			_widgetContainer.anchoredPosition = anchoredPosition;
		}

		public void removeNotification()
		{
			// Without an id there is nothing to remove, so it logs an error and returns.
			if (string.IsNullOrEmpty (notificationId))
			{
				_log.instance.LogErrorFormat(LogTag, "a NotifiableTarget '{1}' for types {0} has no notificationId!",
				                             targetNotificationTypes.enumerableToString (), gameObject == null ? string.Empty :gameObject.name);
				return;
			}

			foreach (var notificationType in targetNotificationTypes)
			{
				_notificationAggregator.instance.removeNotification (notificationType, notificationId);
			}
		}
	}
}
