/*
 * Combines the platform clock and randomizer with device queries: storage paths, app version,
 * screen size, locales, device id, model and IP address. It also adds asset unloading, readiness
 * checks and where the game language comes from.
 */
namespace Platform
{
	/// <summary>
	/// Устройство и платформа: пути, локаль, экран, идентификатор устройства
	/// </summary>
	public interface IPlatformStuff : IPlatformTime, IPlatformRandomizer
	{
		string persistentPath { get; }
		string localSavePath { get; }
		string version { get; }

		int getScreenWidth();
		int getScreenHeight();
		string getDefaultLocale();
		string getCurrentLocale();
		string getDeviceId();
		string getDeviceModel();
		string getIPAddress();
		void unloadUnusedAssets(bool gcCollect = false);
		bool isReady();
		bool readyBinding();
		LocalizationSource getLocalizationSource();
	}
}
