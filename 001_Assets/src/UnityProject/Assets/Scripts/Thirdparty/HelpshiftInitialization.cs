/*
 * Connects the Helpshift SDK to the game. On Start and on each application resume it installs the
 * SDK once per process and requests the unread message count. didReceiveNotificationCount
 * rebroadcasts a count string unchanged as helpshift_notification_update. A finished session
 * refreshes the count and then raises onSessionEnd.
 */
using System;
using Core;
using Platform.Notifications;
using Helpshift;
using Platform;
using UnityEngine;

public class HelpshiftInitialization : MonoBehaviour
{
	private static readonly string LogTag = "Helpshift";

	private static bool _installed;

	private LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
	private LazyInjection<ILog> _log = new LazyInjection<ILog>();

	public event Action onSessionEnd;

	[OnApplicationResume]
	private static void onApplicationResumeHandler()
	{
		updateNotificationCount();
	}

	public static void updateNotificationCount()
	{
		try
		{
			HelpshiftSdk helpshiftSdk = HelpshiftSdk.getInstance();
			// _installed is static, so the install and the push-token hookup happen once for all
			// instances. If install throws, the flag stays false and the next call retries.
			// Removing the handler before adding it keeps it attached only once.
			if (!_installed)
			{
				helpshiftSdk.install();
				TheGame.ioc.getClass<INotificationCenter>().onRemoteNotificationRegistered -= didRegisterForRemoteNotifications;
				TheGame.ioc.getClass<INotificationCenter>().onRemoteNotificationRegistered += didRegisterForRemoteNotifications;
				_installed = true;
			}
			TheGame.ioc.getClass<ILog>().Log(LogTag, "Request notifications count");
			helpshiftSdk.requestUnreadMessagesCount(true);
		}
		catch (Exception ex)
		{
			TheGame.ioc.getClass<ILog>().LogError(LogTag, "HELPSHIFT ERROR " + ex.Message);
		}
	}

	private void Start()
	{
		updateNotificationCount();
	}

	public static void didRegisterForRemoteNotifications(string token)
	{
		HelpshiftSdk.getInstance().registerDeviceToken(token);
	}

	public void didReceiveNotificationCount(string count)
	{
		_log.instance.LogFormat(LogTag, "Notification async count : {0}", count);
		_eventDispatcher.instance.executeEvent("helpshift_notification_update", count);
	}

	public void helpshiftSessionEnded(string message)
	{
		updateNotificationCount();
		if (this.onSessionEnd != null)
		{
			this.onSessionEnd();
		}
	}
}
