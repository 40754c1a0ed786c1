// Stand-in for the Unity engine (SystemInfo, Screen, Input, KeyCode, TouchScreenKeyboard): a headless Android device whose only
// input is a key that the host presses for one frame (Engine.pressKey).
using System;
using System.IO;

namespace UnityEngine
{
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public static class SystemInfo
	{
		static string _id;

		public static string deviceModel { get { return "Headless"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 10 / API-29 (headless)"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return "headless"; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsVibration { get { return false; } }

		// Stable for this install: kept in a file under persistentDataPath.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (_id != null) return _id;
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (File.Exists(file)) _id = File.ReadAllText(file).Trim();
				if (string.IsNullOrEmpty(_id)) { _id = Guid.NewGuid().ToString("N"); File.WriteAllText(file, _id); }
				return _id;
			}
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get { return 320f; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		/// <summary>
		/// In this stub the new size and the fullScreen flag take effect at once, and width and
		/// height can also be set directly; Unity's Screen.width and height are read-only, and a
		/// SetResolution switch happens only when the current frame has finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	// No input arrives headless: every key and button is up.
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static bool anyKey { get { return false; } }
		public static bool anyKeyDown { get { return false; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static string inputString { get { return ""; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		/// <summary>
		/// GetKey is false even for the key that pressKey set, and the string overloads of GetKey
		/// and GetKeyDown never see that key; Unity reports a key as held in the frame its
		/// GetKeyDown is true, and it accepts key names such as escape.
		/// </summary>
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKey(string name) { return false; }
		/// <summary>
		/// While no key is pressed _pressed is KeyCode.None, so in this stub
		/// GetKeyDown(KeyCode.None) is true on those frames, while Unity gives false for None.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return key == _pressed; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKeyUp(string name) { return false; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }

		internal static KeyCode _pressed;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110,
		O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122, Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
		Keypad8 = 264, Keypad9 = 265, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286,
		F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, RightShift = 303, LeftShift = 304,
		RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

	// An on-screen keyboard that nobody types on: it holds the text it is given.
	public class TouchScreenKeyboard
	{
		public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

		public static bool isSupported { get { return true; } }
		public static bool visible { get { return false; } }
		public static bool hideInput { get; set; }
		public static Rect area { get { return new Rect(); } }

		public string text { get; set; }
		public bool active { get; set; }
		public Status status { get; set; } = Status.Visible;
		public bool done { get { return status == Status.Done; } }
		public bool wasCanceled { get { return status == Status.Canceled; } }
		public int characterLimit { get; set; }

		public TouchScreenKeyboard(string text) { this.text = text ?? ""; active = true; }

		public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard(text); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return new TouchScreenKeyboard(text); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) { return new TouchScreenKeyboard(text); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return new TouchScreenKeyboard(text); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return new TouchScreenKeyboard(text); }
	}
}
