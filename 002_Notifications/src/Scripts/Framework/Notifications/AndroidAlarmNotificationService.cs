using UnityEngine;

#if UNITY_ANDROID
public class AndroidAlarmNotificationService
{
    private const string SERVICES_CLASS = "com.pirates.LocalNotifications.LocalNotification";

    private static AndroidAlarmNotificationService mInstance;
    public AndroidAlarmNotificationService() { }

    public static AndroidAlarmNotificationService Instance {
        get {
            if (mInstance == null)
            {
                mInstance = new AndroidAlarmNotificationService();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Schedules the notification.
    /// </summary>
    /// <param name='id'>
    /// Unique notification ID.
    /// </param>
    /// <param name='ticker'>
    /// A line of text that briefly describes the notification.
    /// </param>
    /// <param name='title'>
    /// Notification Title.
    /// </param>
    /// <param name='subTitle'>
    /// Notification Subtitle.
    /// </param>
    /// <param name='timeDelay'>
    /// Time delay in milliseconds.
    /// </param>
    /// <param name='timeInterval'>
    /// Repeat Time in milliseconds.
    /// </param>
    /// <param name='removeDelay'>
    /// time in milliseconds until the nofification is removed from the notifications list.
    /// </param>
    public bool ScheduleNotification(string id, string ticker, string title, string subTitle, 
    long timeDelay, long timeInterval, long removeDelay)
    {
        if (!Application.isEditor)
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(SERVICES_CLASS))
            {
                return pluginClass.CallStatic<bool>("ScheduleNotification", 
                id, ticker, title, subTitle, timeDelay, timeInterval, removeDelay);
            }
        }

        return false;
    }

    /// <summary>
    /// Cancels the alarm.
    /// </summary>
    /// <param name='notificationId'>
    /// Notification Identifier.
    /// </param>
    public bool CancelAlarm(string notificationId)
    {
        if (!Application.isEditor)
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(SERVICES_CLASS))
            {
                return pluginClass.CallStatic<bool>("CancelAlarm", notificationId);
            }
        }

        return false;
    }

    /// <summary>
    /// Cancels scheduled alarms and removes notifications
    /// </summary>
    public bool CancelAllAlarms()
    {
        if (!Application.isEditor)
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(SERVICES_CLASS))
            {
                return pluginClass.CallStatic<bool>("CancelAllAlarms");
            }
        }

        return false;
    }

    /// <summary>
    /// Gets the active notifications in the android notification bar / tray
    /// </summary>
    public string[] GetActiveNotifications()
    {
        if (!Application.isEditor)
        {
            using (AndroidJavaClass pluginClass = new AndroidJavaClass(SERVICES_CLASS))
            {
                return pluginClass.CallStatic<string[]>("GetActiveNotifications");
            }
        }

        return new string[0];
    }

    public void ClearOutdatedNotifications()
    {
    }
}
#endif
