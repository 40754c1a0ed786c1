// Stand-in for the Unity engine (UnityEngine.Application): an Android player with real data folders under the program's folder.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public enum ApplicationInstallMode { Unknown = 0, Store = 1, DeveloperBuild = 2, Adhoc = 3, Enterprise = 4, Editor = 5 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
		English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Icelandic = 19,
		Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
		Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
		Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Hungarian = 18, Unknown = 42
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static event LogCallback logMessageReceived;
		public static event Action quitting;

		/// <summary>
		/// Fixed answers: a store-installed Android player in English on a local network, whatever
		/// the host is.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.Store; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool genuine { get { return true; } }
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get { return "com.game.client"; } }
		public static string productName { get { return "Game"; } }
		public static string companyName { get { return "Company"; } }
		public static string unityVersion { get { return "2018.4.0f1"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static string persistentDataPath { get { return folder("persistent"); } }
		public static string temporaryCachePath { get { return folder("cache"); } }
		public static string streamingAssetsPath { get { return folder("streaming"); } }
		public static string dataPath { get { return folder("data"); } }

		static string folder(string name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name);
			Directory.CreateDirectory(path);
			return path;
		}

		// Asks the host to stop (Engine.quitRequested), sends OnApplicationQuit to the live behaviours and saves PlayerPrefs.
		public static void Quit()
		{
			if (Engine.quitRequested) return;
			quitting?.Invoke();
			Engine.requestQuit();
			PlayerPrefs.Save();
		}

		/// <summary>
		/// The exit code is dropped.
		/// </summary>
		public static void Quit(int exitCode) { Quit(); }

		/// <summary>
		/// Only logs; nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			// Calls back at once with the device id and tracking off, instead of the advertising
			// id Unity fetches.
			delegateMethod?.Invoke(SystemInfo.deviceUniqueIdentifier, false, "");
			return true;
		}

		internal static void raiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
		internal static void clearHandlers() { logMessageReceived = null; quitting = null; }
	}
}
