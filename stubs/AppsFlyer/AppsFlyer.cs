// Stand-in for the AppsFlyer SDK (global class AppsFlyer): a plain stand-in, no tracking service; calls go nowhere.
using System.Collections.Generic;

public class AppsFlyer
{
	public static void init(string devKey, string callbackObject)
	{
	}

	public static void setIsDebug(bool isDebug)
	{
	}

	// No service: no conversion data arrives.
	public static void getConversionData()
	{
	}

	public static void trackAppLaunch()
	{
	}

	// No service: no AppsFlyer id is given.
	public static string getAppsFlyerId()
	{
		return string.Empty;
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
	}
}
