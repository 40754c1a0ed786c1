using System.Collections.Generic;

namespace GameGUI.Notification
{
	/// <summary>
	/// Очередь всплывающих уведомлений (NotificationQueueItem), показываемых по одному, когда игра свободна.
	/// </summary>
	public interface INotificationQueue
	{
		Queue<NotificationQueueItemData> queue { get; }

		void enqueue(NotificationQueueItemData item);
	}
}
