using System;

namespace Platform.Notifications
{
    /// <summary>
    /// Уведомления устройства. Регистрацию push-уведомлений делает платформа; здесь её нет,
    /// поэтому токена нет и событие регистрации не приходит, а уведомления не запрещены.
    /// </summary>
    public class NotificationCenter : INotificationCenter
    {
        public string remoteNotificationToken { get; private set; }

        public event Action<string> onRemoteNotificationRegistered;

        public bool isNotificationsDisabled()
        {
            return false;
        }
    }
}
