// Stand-in for the Unity Analytics service (UnityEngine.Analytics): a plain stand-in, no analytics service; events go nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
		{
			// Always Ok here; Unity can also report other results.
			return AnalyticsResult.Ok;
		}
	}
}
