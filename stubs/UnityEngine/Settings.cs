// Stand-in for the Unity engine (QualitySettings, Caching, AssetBundle): settings kept as values; no bundle can be loaded.
using System;

namespace UnityEngine
{
	public static class QualitySettings
	{
		static int _level = 2;

		/// <summary>
		/// Fixed at three levels in this stub; in Unity the list comes from the project's quality
		/// settings.
		/// </summary>
		public static string[] names { get; } = { "Low", "Medium", "High" };
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static float lodBias { get; set; } = 1f;
		public static int pixelLightCount { get; set; } = 1;
		public static float shadowDistance { get; set; } = 40f;

		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { _level = Math.Max(0, Math.Min(index, names.Length - 1)); }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { SetQualityLevel(index); }
		public static void IncreaseLevel() { SetQualityLevel(_level + 1); }
		public static void DecreaseLevel() { SetQualityLevel(_level - 1); }
	}

	public struct Hash128
	{
		readonly string _text;
		Hash128(string text) { _text = text; }
		public bool isValid { get { return !string.IsNullOrEmpty(_text); } }
		public static Hash128 Parse(string hashString) { return new Hash128(hashString); }
		public override string ToString() { return _text ?? "00000000000000000000000000000000"; }
	}

	// The asset bundle cache is always empty.
	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static long spaceOccupied { get { return 0; } }
		/// <summary>
		/// Reports unlimited free space in this stub, where Unity reports the disk space left for
		/// the cache.
		/// </summary>
		public static long spaceFree { get { return long.MaxValue; } }
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool compressionEnabled { get; set; } = true;

		public static bool ClearCache() { return true; }
		public static bool ClearCache(int expiration) { return true; }
		public static bool ClearAllCachedVersions(string assetBundleName) { return true; }
		public static bool ClearCachedVersion(string assetBundleName, Hash128 hash) { return true; }
		public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) { return true; }
		public static bool IsVersionCached(string url, int version) { return false; }
		public static bool IsVersionCached(string url, Hash128 hash) { return false; }
	}

	// No bundle file can be read headless: loading fails (null), as Unity does for a file that is not a bundle.
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) { Debug.LogError("Unable to open archive file: " + path); return null; }
		public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
		public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) { return LoadFromFile(path); }
		public static AssetBundle LoadFromMemory(byte[] binary) { return null; }
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest(null); }
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { }

		public bool isStreamedSceneAssetBundle { get { return false; } }
		public string[] GetAllAssetNames() { return new string[0]; }
		public string[] GetAllScenePaths() { return new string[0]; }
		public bool Contains(string name) { return false; }
		public Object LoadAsset(string name) { return null; }
		public Object LoadAsset(string name, Type type) { return null; }
		public T LoadAsset<T>(string name) where T : Object { return null; }
		public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest(null); }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(null); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) { return new AssetBundleRequest(null); }
		public Object[] LoadAssetWithSubAssets(string name) { return new Object[0]; }
		public Object[] LoadAssetWithSubAssets(string name, Type type) { return new Object[0]; }
		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new T[0]; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { _destroyed = true; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset) { this.asset = asset; allAssets = asset == null ? new Object[0] : new[] { asset }; complete(); }
		public Object asset { get; private set; }
		public Object[] allAssets { get; private set; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; complete(); }
		public AssetBundle assetBundle { get; private set; }
	}
}
