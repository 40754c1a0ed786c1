/*
 * A MonoBehaviour that owns the loaded asset bundles and serves assets from them. Start resolves
 * its services from the game container and reads the bundle versions shipped in Resources.
 * loadBundle picks a URL and runs a coroutine that downloads through Unity's cache, retries on
 * failure and indexes the bundle. _assetBundles maps a bundle path to its record, and
 * _resourceToBundle maps each lowercased asset name to the first record that indexed it. Every
 * asset lookup goes through that second map, so a bundle must finish loading before its assets can
 * be found.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Platform.Storage;
using Server.Auxiliary;
using UnityEngine;
using UnityEngine.Networking;
using Core;

namespace Platform
{
	public class ResourceManagerGameObject : MonoBehaviour
	{
		private class AssetBundleRecord
		{
			/// <summary>
			/// Holds the URL the bundle was loaded from. downloadAssetBundle compares it to tell
			/// whether the same version is already loaded.
			/// </summary>
			public string name;
			public AssetBundle assetBundle;
		}

		private const string DefaultBundlesFile = "defaultBundleVersions";
		private const string LogTag = "ResourceManager";

		private ILog _log;
		private ISettings _settings;
		private IStreamingAssetsStorage _streamingAssetsStorage;
		/// <summary>
		/// Keyed by the bundlePath given to loadBundle.
		/// </summary>
		private readonly Dictionary<string, AssetBundleRecord> _assetBundles = new Dictionary<string, AssetBundleRecord>();
		/// <summary>
		/// Keyed by lowercased full asset name, e.g. "assets/bundleresources/ui/icon.png".
		/// </summary>
		private readonly Dictionary<string, AssetBundleRecord> _resourceToBundle = new Dictionary<string, AssetBundleRecord>();
		private Thread _decompressThread;
		/// <summary>
		/// Total number of attempts. tryNum starts at 1, so failures on tries 1 and 2 start another
		/// attempt and a failure on try 3 is reported.
		/// </summary>
		private const int TryCount = 3;

		private Dictionary<string, int> _defaultBundles;

		private void Start()
		{
			// Calls made before Start has run find these fields null; loadBundle, for one, uses
			// _log straight away.
			_log = TheGame.ioc.getClass<ILog>(false);
			_settings = TheGame.ioc.getClass<ISettings>(false);
			_streamingAssetsStorage = TheGame.ioc.getClass<IStreamingAssetsStorage>(false);
			readDefaultVersions();
		}

		private void readDefaultVersions()
		{
			List<BulkDownloaderTask> defaultBundles = null;

			TextAsset asset = Resources.Load(DefaultBundlesFile) as TextAsset;

			if (asset != null)
			{
				string allText = asset.text;

				if (!string.IsNullOrEmpty(allText))
				{
					defaultBundles = BulkDownloaderTaskParser.deserialize(allText);
				}
			}

			if (defaultBundles == null)
			{
				defaultBundles = new List<BulkDownloaderTask>();
			}

			// Keys drop the first character of each fileName, so "/s/bundles/x" becomes
			// "s/bundles/x", the form compared with bundlePath in getBundleURL. ToDictionary
			// throws ArgumentException on a repeated key.
			_defaultBundles = BulkDownloaderTaskFilter.filterStartWith(defaultBundles, "/s/bundles/Android/")
				.ToDictionary(x => x.fileName.Substring(1), x => x.fileRevision);
		}

		public T getResource<T>(string path) where T : UnityEngine.Object
		{
			string assetBundlePath;

			AssetBundleRecord record = getAssetBundle(path, out assetBundlePath);

			if (record == null)
			{
				return null;
			}

			// Component types are not loaded as assets directly: the GameObject at that path is
			// loaded and the component read from it, giving null if either is missing.
			if (typeof(T).IsSubclassOf(typeof(Component)))
			{
				GameObject obj = record.assetBundle.LoadAsset<GameObject>(assetBundlePath);
				return obj == null ? null : obj.GetComponent<T>();
			}
			else
			{
				return record.assetBundle.LoadAsset<T>(assetBundlePath);
			}
		}

		public T[] getResourceAll<T>(string path) where T : UnityEngine.Object
		{
			string assetBundlePath;

			AssetBundleRecord record = getAssetBundle(path, out assetBundlePath);
			// LoadAssetWithSubAssets also returns sub-assets, such as each sprite sliced from one
			// texture.
			return record != null ? record.assetBundle.LoadAssetWithSubAssets<T>(assetBundlePath) : null;
		}

		public AssetBundleRequest getResourceAsync<T>(string path) where T : UnityEngine.Object
		{
			string assetBundlePath;

			AssetBundleRecord record = getAssetBundle(path, out assetBundlePath);

			return record != null ? record.assetBundle.LoadAssetAsync<T>(assetBundlePath) : null;
		}

		public bool checkBundleCaching(string bundlePath, int version)
		{
			string localBundlePath = FileUtility.appendToPath(Application.streamingAssetsPath, bundlePath);
			// Uses the same URL choice as loadBundle, so the check matches the cache entry a load
			// would use. getBundleURL may also clear the cached copy of an older shipped version.
			var url = getBundleURL(bundlePath, version, localBundlePath);
			return Caching.IsVersionCached(url, version);
		}

		public void loadBundle(string bundlePath, int version, Action<AssetBundle, string> callback, Action<float, bool> onProgress)
		{
			string localBundlePath = FileUtility.appendToPath(Application.streamingAssetsPath, bundlePath);

			//log
			_log.Log(LogTag, "Bundle path: " + bundlePath);
			_log.Log(LogTag, "Local bundle path: " + localBundlePath);

			var url = getBundleURL(bundlePath, version, localBundlePath);
			StartCoroutine(downloadAssetBundle(bundlePath, url, version, 1, callback, onProgress));
		}

		public void unloadBundle(string key, bool unloadAllObjects = false)
		{
			if (!_assetBundles.ContainsKey(key))
			{
				return;
			}

			AssetBundleRecord record = _assetBundles[key];
			// With unloadAllObjects false, assets already loaded from the bundle stay alive; with
			// true, they are destroyed too. The index is cleared before the record is removed
			// because deindexResources still reads the bundle's asset names.
			record.assetBundle.Unload(unloadAllObjects);
			deindexResources(record);
			_assetBundles.Remove(key);
		}

		public List<string> getBundleNames()
		{
			var result = new List<string>(_assetBundles.Keys);
			return result;
		}

		public List<string> getAssetNames()
		{
			var result = new List<string>(_resourceToBundle.Keys);
			return result;
		}

		private void indexResources(AssetBundleRecord record)
		{
			string[] allNames = record.assetBundle.GetAllAssetNames();
			for (int i = 0; i < allNames.Length; ++i)
			{
				// Names are lowercased to match getAssetBundle's lowercased lookup. The first
				// bundle to index a name keeps it, and later duplicates are only logged.
				string assetName = allNames[i].ToLower();
				if (_resourceToBundle.ContainsKey(assetName))
				{
					_log.LogFormat(LogTag, "Warning: asset with name {0} is already linked to {1}", assetName, _resourceToBundle[assetName].name);
				}
				else
				{
					_log.LogFormat(LogTag, "Resource with name {0} has been indexed", assetName);
					_resourceToBundle.Add(assetName, record);
				}
			}
		}

		private void deindexResources(AssetBundleRecord record)
		{
			foreach (string assetName in record.assetBundle.GetAllAssetNames())
			{
				AssetBundleRecord assetBundleRecord = _resourceToBundle[assetName];
				// A name that another bundle indexed first keeps its link to that bundle.
				if (record != assetBundleRecord)
				{
					_log.LogFormat(LogTag, "Warning: can't remove link to asset {0} 'cause it is linked to another bundle {1}", assetName, assetBundleRecord.name);
				}
				else
				{
					_resourceToBundle.Remove(assetName);
				}
			}
		}

		private AssetBundleRecord getAssetBundle(string path, out string assetBundlePath)
		{
			// The path goes under "Assets/BundleResources" through FileUtility.appendToPath and is
			// then lowercased, so "UI/Icon.png" is looked up as
			// "assets/bundleresources/ui/icon.png".
			assetBundlePath = FileUtility.appendToPath("Assets/BundleResources", path).ToLower();

			if (!_resourceToBundle.ContainsKey(assetBundlePath))
			{
				_log.LogErrorFormat(LogTag, "'_resourceToBundle' doesn't contain record for '{0}'", assetBundlePath);
				return null;
			}

			var record = _resourceToBundle[assetBundlePath];
			return record;
		}

		private IEnumerator downloadAssetBundle(string bundlePath, string url, int version, int tryNum, Action<AssetBundle, string> callback, Action<float, bool> onProgress)
		{
			// The part after the last slash is the name passed to Caching.ClearAllCachedVersions
			// below.
			string bundleName = bundlePath.Substring(bundlePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
			string keyName = bundlePath;
			bool isLocalBundle = url.StartsWith("file") || url.StartsWith("jar:file");

			// cache, so we won't re-download here
			if (_assetBundles.ContainsKey(keyName) && _assetBundles[keyName].name == url)
			{
				var record = _assetBundles[keyName];
				callback(record.assetBundle, String.Empty);
				yield return null;
				yield break;
			}

			DateTime startTime = DateTime.Now;
			AssetBundle bundle = null;

			// Wait for the caching system to be ready
			while (!Caching.ready)
			{
				yield return null;
			}

			// When this version is not cached, every cached version under the bundle name is
			// cleared first, so only the new one stays.
			bool isDownload = !Caching.IsVersionCached(url, version);

			if (isDownload)
			{
				Caching.ClearAllCachedVersions(bundleName);
			}

			_log.LogFormat(LogTag, "Loading asset bundle from {0}", url);
			if (onProgress != null)
				onProgress(0, isLocalBundle);

			// The version number ties the download to Unity's cache, and a CRC of 0 skips the
			// checksum check.
			using (var webRequest = UnityWebRequest.GetAssetBundle(url, (uint)version, 0))
			{
				webRequest.SendWebRequest();
				do
				{
					// Progress is reported only for real downloads; a cached load reports just the
					// initial 0.
					if (isDownload)
					{
						if (onProgress != null)
							onProgress(webRequest.downloadProgress, isLocalBundle);
					}
					yield return null;
				}
				while (!webRequest.isDone);

				if (webRequest.isNetworkError || webRequest.isHttpError)
				{
					if (tryNum < TryCount)
					{
						_log.LogError(LogTag, "Error while bundle download. Try again!");
						// The retry runs as a new coroutine and this one ends, so only the last
						// attempt calls the callback.
						StartCoroutine(downloadAssetBundle(bundlePath, url, version, ++tryNum, callback, onProgress));
						yield break;
					}
					_log.LogErrorFormat(LogTag, "Error: {0}", webRequest.error);
					callback(null, webRequest.error);
					yield break;
				}

				// The bundle must be read here, before the using block disposes the request.
				bundle = ((DownloadHandlerAssetBundle)webRequest.downloadHandler).assetBundle;
			}

			_log.LogFormat(LogTag, "Loaded. Time {0} ms", (DateTime.Now - startTime).TotalMilliseconds);

			var newRecord = new AssetBundleRecord
			{
				assetBundle = bundle,
				name = url
			};

			// Replaces any record stored under this key. indexResources then links only the names
			// that are not yet indexed.
			_assetBundles[keyName] = newRecord;
			indexResources(newRecord);
			callback(newRecord.assetBundle, String.Empty);
		}

		private string getBundleURL(string bundlePath, int version, string localBundlePath)
		{
			string url = string.Empty;

			// The local copy is used only if the file is in streaming assets and its shipped
			// version equals the requested one.
			if (_streamingAssetsStorage.fileExists(bundlePath) &&
				_defaultBundles.ContainsKey(bundlePath) && _defaultBundles[bundlePath] == version)
			{
				if (!localBundlePath.Contains("://"))
				{
					url = "file://" + localBundlePath;
				}
				else
				{
					url = localBundlePath;
				}
				_log.LogFormat(LogTag, "Loading local bundle {0}", url);
			}
			else
			{
				if (_defaultBundles.ContainsKey(bundlePath) && _defaultBundles[bundlePath] != version)
				{
					// When the requested version differs from the shipped one, a cached copy of
					// the shipped version is cleared.
					if (checkBundleCaching(bundlePath, _defaultBundles[bundlePath]))
					{
						_log.LogFormat(LogTag, "Remove bundle {0} with version {1} from cash. New version is {2}",
									   bundlePath, _defaultBundles[bundlePath], version);
						Caching.ClearAllCachedVersions(bundlePath);
					}
				}
				// For version 12 this gives the file-server path followed by "?v=12"; the query
				// makes the URL differ per version.
				url = string.Format("{0}?v={1}", FileUtility.appendToPath(_settings.serverConfiguration.fileServer, bundlePath), version);
			}
			return url;
		}
	}
}
