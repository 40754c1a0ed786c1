/*
 * Subscribes tutorial_complete, intro_complete and region_complete to the Unity Analytics custom
 * events TutorialComplete, IntroComplete and RegionComplete. Each handler logs under the
 * UnityAnalytics tag, sends only when isProdServer returns true, and swallows any exception.
 * Unlike FacebookInitialization and FirebaseInitialization, it does not listen to
 * custom_thirdparty_events.
 */
using System.Collections.Generic;
using Core;
using Game;
using UnityEngine.Analytics;

public static class UnityAnalyticsInitialization
{
	public static void init()
	{
		TheGame.ioc.getClass<IEventDispatcher>().addEventListener("tutorial_complete", onTutorialComplete);
		TheGame.ioc.getClass<IEventDispatcher>().addEventListener("intro_complete", onIntroComplete);
		TheGame.ioc.getClass<IEventDispatcher>().addEventListener("region_complete", onRegionComplete);
	}

	/// <summary>
	/// Accepts any object whose string form parses as an int, so 5 or "5" sends LevelUp with level
	/// 5; null or non-numeric input sends nothing.
	/// </summary>
	private static void onLevelUp(object levelObj)
	{
		try
		{
			int result = 0;
			if (levelObj != null && int.TryParse(levelObj.ToString(), out result))
			{
				TheGame.ioc.getClass<ILog>().LogFormat("UnityAnalytics", "Level up: {0}", result);
				if (TheGame.ioc.getClass<IGameController>().isProdServer())
				{
					Analytics.CustomEvent("LevelUp", new Dictionary<string, object> { { "level", result } });
				}
			}
		}
		catch
		{
		}
	}

	private static void onTutorialComplete(object na)
	{
		try
		{
			TheGame.ioc.getClass<ILog>().Log("UnityAnalytics", "Tutorial complete");
			if (TheGame.ioc.getClass<IGameController>().isProdServer())
			{
				Analytics.CustomEvent("TutorialComplete");
			}
		}
		catch
		{
		}
	}

	private static void onIntroComplete(object na)
	{
		try
		{
			TheGame.ioc.getClass<ILog>().Log("UnityAnalytics", "Intro complete");
			if (TheGame.ioc.getClass<IGameController>().isProdServer())
			{
				Analytics.CustomEvent("IntroComplete");
			}
		}
		catch
		{
		}
	}

	private static void onRegionComplete(object na)
	{
		try
		{
			TheGame.ioc.getClass<ILog>().Log("UnityAnalytics", "Region complete");
			if (TheGame.ioc.getClass<IGameController>().isProdServer())
			{
				Analytics.CustomEvent("RegionComplete");
			}
		}
		catch
		{
		}
	}
}
