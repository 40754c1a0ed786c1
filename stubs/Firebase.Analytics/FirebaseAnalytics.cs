// Stand-in for the Firebase Analytics SDK: a plain stand-in, no analytics service; events go nowhere.
namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public static void LogEvent(string name)
		{
		}
	}
}
