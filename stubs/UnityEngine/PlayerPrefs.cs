// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): values held in memory, read from and written (Save, Application.Quit)
// to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _values;

		static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		// One line a value: type letter, key and value, both base64.
		static Dictionary<string, object> values
		{
			get
			{
				if (_values != null) return _values;
				_values = new Dictionary<string, object>();
				// The values are read from this file once, on first use. Unity itself keeps prefs
				// in the registry or in the platform's preference files, so values saved by a
				// Unity build are not seen here.
				if (!File.Exists(file)) return _values;
				foreach (string line in File.ReadAllLines(file))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = decode(p[1]), v = decode(p[2]);
					if (p[0] == "i") _values[key] = int.Parse(v, CultureInfo.InvariantCulture);
					else if (p[0] == "f") _values[key] = float.Parse(v, CultureInfo.InvariantCulture);
					else _values[key] = v;
				}
				return _values;
			}
		}

		static string encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
		static string decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value ?? ""; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (var kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				lines.Add(type + "\t" + encode(kv.Key) + "\t" + encode(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			}
			File.WriteAllLines(file, lines);
		}
	}
}
