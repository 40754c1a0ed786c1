/*
 * Registers and unregisters game notifications, cancels or reschedules local ones, clears the app
 * badge, and lists or clears received ones.
 */
namespace Game.Notifications {
    using System.Collections.Generic;



    public interface IGameNotifications {
        void register();
        void unregister();
        void cancelAllLocalNotifications();
        void rescheduleAllNotifications();
        void removeAppIconBadgeNumber();
        List<string> getReceivedNotifications();
        void clearReceivedNotifications();
    }
}
