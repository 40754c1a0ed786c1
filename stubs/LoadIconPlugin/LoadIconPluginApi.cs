// Stand-in for the device's native loading-icon plugin: there is no device screen here, so the calls do nothing.
public static class LoadIconPluginApi
{
	public static void startAnimation(int x, int y, int width, int height, int frames)
	{
	}

	public static void setIconAlpha(float alpha)
	{
	}

	public static void stopAnimation()
	{
	}
}
