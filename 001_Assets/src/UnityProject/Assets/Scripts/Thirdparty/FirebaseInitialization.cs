/*
 * Subscribes two dispatcher events to Firebase Analytics. custom_thirdparty_events forwards its
 * payload string as the event name, and tutorial_complete logs a fixed event. Both handlers log
 * locally, send only when isProdServer is true, and swallow exceptions.
 */
using Core;
using Firebase.Analytics;
using Game;

public static class FirebaseInitialization
{
	public static void init()
	{
		TheGame.ioc.getClass<IEventDispatcher>().addEventListener("custom_thirdparty_events", onCustomEvent);
		TheGame.ioc.getClass<IEventDispatcher>().addEventListener("tutorial_complete", tutorialComplete);
	}

	private static void onCustomEvent(object eventName)
	{
		try
		{
			string text = eventName as string;
			TheGame.ioc.getClass<ILog>().Log("Firebase", text);
			if (TheGame.ioc.getClass<IGameController>().isProdServer())
			{
				FirebaseAnalytics.LogEvent(text);
			}
		}
		catch
		{
		}
	}

	private static void tutorialComplete(object eventName)
	{
		try
		{
			TheGame.ioc.getClass<ILog>().Log("Firebase", "tutorial_complete");
			if (TheGame.ioc.getClass<IGameController>().isProdServer())
			{
				FirebaseAnalytics.LogEvent("tutorial_complete");
			}
		}
		catch
		{
		}
	}
}
