/*
 * Supplies platform facts through the IPlatformStuff, IPlatformTime and IPlatformRandomizer
 * interfaces. These cover clock values, storage paths under Unity's persistent data folder, screen
 * size, device information, random indices from one System.Random, and locale codes. All locale
 * methods go through languageToLocale, which maps any unlisted language to en_US. getCurrentLocale
 * caches the system language on its first call, while getLocalizationSource and
 * getCurrentCultureCode read it fresh each time.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace Platform
{
	public class PlatformStuff : IPlatformStuff, IPlatformTime, IPlatformRandomizer
	{
		private LazyInjection<Core.ISettings> _settings = new LazyInjection<Core.ISettings>();

		public DateTime now
		{
			get { return DateTime.Now; }
		}

		public DateTime nowUtc
		{
			get { return DateTime.UtcNow; }
		}

		public string persistentPath
		{
			get
			{
				return Storage.FileUtility.appendToPath(Application.persistentDataPath, "data");
			}
		}

		public string localSavePath
		{
			get
			{
				return Storage.FileUtility.appendToPath(Application.persistentDataPath, "data/localsave");
			}
		}

		public string version
		{
			get
			{
				return Application.version;
			}
		}

		/// <summary>
		/// Shared by both randomIndex overloads; created with System.Random's default, time-based
		/// seed.
		/// </summary>
		private System.Random _random = new System.Random();

		/// <summary>
		/// Null until getCurrentLocale first runs; after that, a change of the system language is
		/// not seen by that method.
		/// </summary>
		private SystemLanguage? _currentLanguage;

		public int getScreenWidth()
		{
			return Screen.width;
		}

		public int getScreenHeight()
		{
			return Screen.height;
		}

		public string getDefaultLocale()
		{
			return languageToLocale(SystemLanguage.English);
		}

		public string getCurrentLocale()
		{
			if (!_currentLanguage.HasValue)
			{
				_currentLanguage = Application.systemLanguage;
			}

			return languageToLocale(_currentLanguage.Value);
		}

		public string getDeviceId()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public string getDeviceModel()
		{
			String model = "PC";

			return model = SystemInfo.deviceModel;
		}

		public string getIPAddress()
		{
			return Network.player.externalIP;
		}

		/// <summary>
		/// The optional collection runs before Resources.UnloadUnusedAssets, so objects that only
		/// finalizers still held no longer count as references to assets.
		/// </summary>
		public void unloadUnusedAssets(bool gcCollect = false)
		{
			if (gcCollect)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
			}

			Resources.UnloadUnusedAssets();
		}

		// платформе нечего ждать при запуске: она готова сразу
		public bool isReady()
		{
			return true;
		}

		/// <summary>
		/// Forwards to isReady, so it returns true here as well.
		/// </summary>
		public bool readyBinding()
		{
			return isReady();
		}

		public LocalizationSource getLocalizationSource()
		{
			SystemLanguage language = Application.systemLanguage;
			// Returns Device for English or any language with its own mapping, and Default for
			// unmapped languages. For example, German maps to de_DE, which differs from en_US, so
			// the result is Device; Polish falls to en_US, equals the default, and is not English,
			// so the result is Default.
			return language == SystemLanguage.English || languageToLocale(language) != getDefaultLocale() ? LocalizationSource.Device : LocalizationSource.Default;
		}

		public int randomIndex(int maximum)
		{
			// Returns 0 to maximum-1. A maximum of 0 gives 0, and a negative maximum throws
			// ArgumentOutOfRangeException.
			return _random.Next(maximum);
		}

		public int randomIndex(int minimum, int maximum)
		{
			// The minimum is inclusive and the maximum exclusive, so (3, 3) returns 3. A minimum
			// above the maximum throws ArgumentOutOfRangeException.
			return _random.Next(minimum, maximum);
		}

		private static string languageToLocale(SystemLanguage language)
		{
			string result;

			switch (language)
			{
				case SystemLanguage.ChineseTraditional:
					result = "zh_TW";
					break;
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.Chinese:
					result = "zh_CN";
					break;
				case SystemLanguage.Japanese:
					result = "ja_JP";
					break;
				case SystemLanguage.Korean:
					result = "ko_KR";
					break;
				case SystemLanguage.French:
					result = "fr_FR";
					break;
				case SystemLanguage.German:
					result = "de_DE";
					break;
				case SystemLanguage.Italian:
					result = "it_IT";
					break;
				case SystemLanguage.Spanish:
					result = "es_ES";
					break;
				case SystemLanguage.Russian:
					result = "ru_RU";
					break;
				case SystemLanguage.Portuguese:
					// Portuguese maps to the Brazilian locale code, not Portugal's.
					result = "pt_BR";
					break;
				case SystemLanguage.Turkish:
					result = "tr_TR";
					break;

				default:
					result = "en_US";
					break;
			}

			return result;
		}

		public static string getCurrentCultureCode()
		{
			var language = Application.systemLanguage;
			// Converts the underscore form to the hyphenated form .NET culture names use, e.g.
			// "zh_TW" becomes "zh-TW".
			return languageToLocale(language).Replace('_', '-');
		}
	}
}
