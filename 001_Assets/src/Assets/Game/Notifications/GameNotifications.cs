namespace Game.Notifications {
    using System.Collections.Generic;

    /// <summary>
    /// Локальные уведомления устройства. На Android - через плагин com.pirates.LocalNotifications
    /// (AndroidAlarmNotificationService): отмена будильников, уведомления в шторке.
    /// Полученные уведомления (те, что в шторке) копятся до clearReceivedNotifications - для статистики.
    /// </summary>
    public class GameNotifications : IGameNotifications {
        private const string LogTag = "GameNotifications";

        private readonly ILog _log;
        private readonly List<string> _received = new List<string>();
        private bool _registered;

        public GameNotifications(ILog log) {
            _log = log;
        }

        public void register() {
            _registered = true;
            collectReceived();
            rescheduleAllNotifications();
        }

        public void unregister() {
            _registered = false;
        }

        public void cancelAllLocalNotifications() {
#if UNITY_ANDROID
            if (!AndroidAlarmNotificationService.Instance.CancelAllAlarms()) {
                _log.Log(LogTag, "cancel all alarms: nothing cancelled");
            }
#endif
        }

        // Будильники живут в плагине и переживают перезапуск игры: убираем устаревшие
        public void rescheduleAllNotifications() {
            if (!_registered) {
                return;
            }
#if UNITY_ANDROID
            AndroidAlarmNotificationService.Instance.ClearOutdatedNotifications();
#endif
        }

        // На Android счётчик на иконке - это уведомления в шторке: убираем их
        public void removeAppIconBadgeNumber() {
            collectReceived();
#if UNITY_ANDROID
            foreach (string id in AndroidAlarmNotificationService.Instance.GetActiveNotifications()) {
                AndroidAlarmNotificationService.Instance.CancelAlarm(id);
            }
#endif
        }

        public List<string> getReceivedNotifications() {
            collectReceived();
            return new List<string>(_received);
        }

        public void clearReceivedNotifications() {
            _received.Clear();
        }

        private void collectReceived() {
#if UNITY_ANDROID
            foreach (string id in AndroidAlarmNotificationService.Instance.GetActiveNotifications()) {
                if (!_received.Contains(id)) {
                    _received.Add(id);
                }
            }
#endif
        }
    }
}
