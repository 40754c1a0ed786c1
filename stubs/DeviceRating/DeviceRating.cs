// Stand-in for the DeviceRating plugin (eageramoeba): it rates the device by benchmarks; there is no device here,
// so a run gives no rating (AverageScore 0), which the game treats as "can't calculate".
namespace eageramoeba.DeviceRating
{
	public static class DeviceRating
	{
		public static float AverageScore { get; private set; }

		public static void RunMe()
		{
			AverageScore = 0f;
		}
	}
}
