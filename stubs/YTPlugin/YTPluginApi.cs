// Stand-in for the device's native YouTube player plugin: there is no device screen here, so nothing plays.
public static class YTPluginApi
{
	public static void playYoutube(string youtubeId)
	{
	}

	public static void stopYoutube()
	{
	}
}
