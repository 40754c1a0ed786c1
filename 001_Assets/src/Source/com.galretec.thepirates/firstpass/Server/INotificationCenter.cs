using System;

namespace Platform.Notifications
{
    /// <summary>
    /// Уведомления устройства: токен удалённых (push) уведомлений и их разрешение.
    /// </summary>
    public interface INotificationCenter
    {
        string remoteNotificationToken { get; }

        event Action<string> onRemoteNotificationRegistered;

        bool isNotificationsDisabled();
    }
}
