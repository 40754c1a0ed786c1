/*
 * Unity component that shows a badge widget inside a named child container for a set of
 * notification types. init records the container name, whether to show a count, and the types.
 * Start then finds the container and registers with the aggregator, which later calls update with
 * notifications; OnDestroy unregisters. init must run before Start, or the component never
 * registers. NotifiableFiltering runs notifications through a filter delegate before the base
 * update.
 */
using System;
using System.Collections.Generic;
using Common;
using Platform;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Notification
{
	public class Notifiable:MonoBehaviour
	{
		public const string NotificationContainerName = "NotificationContainer";

		private const string LogTag = "Notifiable";

		public Action<NotificationWidget> onWidgetCreated;
		protected NotificationType[] targetNotificationTypes;
		protected NotificationWidget _notificationWidget;
                protected RectTransform _widgetContainer;
		private string _notificationContainerName;
		private bool _hasCount;

                protected readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		protected readonly LazyInjection<IGUINotificationAggregator> _notificationAggregator = new LazyInjection<IGUINotificationAggregator>();
		public void init(string notificationContainerName, bool hasCount, params NotificationType[] targetNotificationTypes)
                {
			// Only the first init with a non-empty type list takes effect; later calls are
			// ignored.
			if (this.targetNotificationTypes != null && this.targetNotificationTypes.Length > 0)
			{
				return;
			}

			this.targetNotificationTypes = targetNotificationTypes;
			_notificationContainerName = notificationContainerName;
			_hasCount = hasCount;
                }

		private void Start()
		{
			// Searches this object's children for the container by name. Without a container or
			// without types, the component logs an error and never registers.
			_widgetContainer = SceneUtils.findChildRecursive<RectTransform> (gameObject, _notificationContainerName, false);
			if (_widgetContainer == null)
			{
				_log.instance.LogErrorFormat (LogTag, "'{0}' has no _widgetContainer", gameObject.name);
				return;
			}

		if (targetNotificationTypes == null || targetNotificationTypes.Length == 0)
			{
				_log.instance.LogErrorFormat (LogTag, "'{0}' has no targetNotificationTypes", gameObject.name);
				return;
			}

			_notificationAggregator.instance.addNotifiable (this, targetNotificationTypes);
		}

		private void  OnDestroy()
		{
			// Unregisters only when the aggregator is available through safeInstance.
			if (_notificationAggregator.safeInstance != null) 
			{
				_notificationAggregator.safeInstance.removeNotifiable (this);
			}
		}

		public virtual void update(Dictionary<NotificationType, List<string>> notifications)
		{
			// The badge shows when the total count is non-zero; its text is the count when
			// _hasCount is set, otherwise "!".
			var count = NotificationUtils.count (notifications);
			NotificationUtils.updatedWidget (ref _notificationWidget, count != 0,
			                                _widgetContainer, _hasCount ? (object)count : "!" , onWidgetCreated);
		}
	}

        public class NotifiableFiltering:Notifiable
        {
		/// <summary>
		/// Invoked without a null check, so it must be assigned before the aggregator first calls
		/// update.
		/// </summary>
		public Func<Dictionary<NotificationType, List<string>>, Dictionary<NotificationType, List<string>>> filter;

		public override void update(Dictionary<NotificationType, List<string>> notifications)
		{
			var value = filter(notifications);
                        base.update(value);
                }
	}
}
