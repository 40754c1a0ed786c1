/*
 * Loads Unity assets by trying the built-in Resources folders first. When that fails, it falls
 * back to asset bundles held by a ResourceManagerGameObject, which it finds lazily in the loaded
 * scenes. For bundle lookups it tries file extensions picked by the requested type, muting the log
 * during the attempts so only logResult reports the final miss. It forwards bundle download,
 * unload and listing calls to that object, keeps the last loaded path and error, and runs
 * asynchronous loads as coroutines on the home-thread helper that return waitable results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace Platform
{
	public class ResourceManager : IResourceManager
	{
		private const string LogTag = "ResourceManager";
		private const string BundleResourcesPath = "bundle_resources";
		/// <summary>
		/// Its length is cut from indexed asset names in GetAllAssetsAtPath. For example,
		/// "assets/bundleresources/ui/icon.png" becomes "ui/icon.png", which getAssetBundle
		/// prefixes back when the asset is loaded.
		/// </summary>
		private const string BundleAssetsPath = "assets/bundleresources/";

		/// <summary>
		/// Extensions are tried in array order and the first hit wins; a sprite at "ui/icon" is
		/// tried as "ui/icon.tga", then ".psd", ".png", ".jpg".
		/// </summary>
		private string[] SpriteFileExtensions = { "tga", "psd", "png", "jpg" };
		private string[] AnimationFileExtensions = { "anim", "fbx" };
		private string[] AnimationControllerFileExtensions = { "controller" };
		private string[] FontsFileExtensions = { "otf", "asset" };
		private string[] PrefabsFileExtensions = { "prefab" };

		private readonly ILog _log;
		private ResourceManagerGameObject _resourceManagerGO;
		private readonly IHomeThreadHelper _homeThread;

		/// <summary>
		/// Set by loadBundle's completion callback, with the path of the call that finished last.
		/// </summary>
		public string lastLoadedBundlePath { get; private set; }
		/// <summary>
		/// Cleared to empty when loadBundle starts, then set from the download result.
		/// </summary>
		public string error { get; private set; }

		// ревизии данных, уже скачанных в этой сессии: папка -> ревизия
		public Dictionary<string, string> localResourceRevisions { get; } = new Dictionary<string, string>();

		// контрольные суммы данных, лежащих в сборке (Resources/bundle_resources: строки "путь сумма"), или null
		public Dictionary<string, string> bundleResources
		{
			get
			{
				// The list is loaded and parsed again on every access.
				TextAsset list = Resources.Load<TextAsset>(BundleResourcesPath);
				if (list == null)
				{
					return null;
				}

				var result = new Dictionary<string, string>();
				foreach (string line in list.text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] pathAndChecksum = line.Split(' ');
					// Each line must hold a path, a space and a checksum; a line without a space
					// throws IndexOutOfRangeException. A repeated path keeps the later checksum.
					result[pathAndChecksum[0]] = pathAndChecksum[1];
				}
				return result;
			}
		}

		private ResourceManagerGameObject resourceManagerGO
		{
			get
			{
				if (_resourceManagerGO == null)
				{
					// Searches again on each access until a ResourceManagerGameObject exists in a
					// loaded scene; until then this returns null.
					_resourceManagerGO = UnityEngine.Object.FindObjectOfType<ResourceManagerGameObject>();
				}

				return _resourceManagerGO;
			}
		}

		public ResourceManager(ILog log, IHomeThreadHelper homeThread)
		{
			_log = log;
			_homeThread = homeThread;
		}

		public void clearCache()
		{
			Caching.ClearCache();
		}

		public T getResource<T>(string path) where T : UnityEngine.Object
		{
			// Resources needs the path without an extension. The original path is kept for the
			// bundle lookups below, which add their own extensions.
			T result = Resources.Load<T>(Storage.FileUtility.withoutExtension(path));

			if (result == null)
			{
				Type type = typeof(T);

				if (type == typeof(Sprite) || type == typeof(Texture))
				{
					result = bundlesLoadWithExtensions<T>(path, SpriteFileExtensions);
				}
				else if (type == typeof(AnimationClip))
				{
					result = bundlesLoadWithExtensions<T>(path, AnimationFileExtensions);
				}
				else if (type == typeof(RuntimeAnimatorController))
				{
					result = bundlesLoadWithExtensions<T>(path, AnimationControllerFileExtensions);
				}
				else if (type == typeof(Font) || type == typeof(TMPro.TMP_FontAsset))
				{
					result = bundlesLoadWithExtensions<T>(path, FontsFileExtensions);
				}
				else if (type == typeof(GameObject))
				{
					result = bundlesLoadWithExtensions<T>(path, PrefabsFileExtensions);
				}
				else
				{
					// Other types, including components, are looked up in bundles with the path
					// exactly as passed, so the caller must include the extension.
					result = bundlesLoad<T>(path);
				}
			}

			logResult(result, path);

			return result;
		}

		public T[] getResourceAll<T>(string path) where T : UnityEngine.Object
		{
			// Only Sprite gets a bundle fallback. logResult reports a null array, not an empty
			// one.
			T[] result = Resources.LoadAll<T>(Storage.FileUtility.withoutExtension(path));

			if (result == null || result.Length == 0)
			{
				Type type = typeof(T);

				if (type == typeof(Sprite))
				{
					result = bundlesLoadWithExtensionsAll<T>(path, SpriteFileExtensions);
				}
			}

			logResult(result, path);

			return result;
		}

		private T bundlesLoadWithExtensions<T>(string path, string[] extensions) where T : UnityEngine.Object
		{
			// The caller's mute state is saved and restored so nesting keeps working. Each miss
			// below would otherwise log an error from getAssetBundle.
			bool muted = _log.mute;

			_log.mute = true;
			T result = null;
			foreach (string extension in extensions)
			{
				result = bundlesLoad<T>(string.Format("{0}.{1}", path, extension));
				if (result != null)
				{
					break;
				}
			}
			_log.mute = muted;

			return result;
		}

		private T[] bundlesLoadWithExtensionsAll<T>(string path, string[] extensions) where T : UnityEngine.Object
		{
			bool muted = _log.mute;

			_log.mute = true;
			T[] result = null;
			foreach (string extension in extensions)
			{
				// A path that already ends with the extension is used as given; "ui/atlas.png"
				// loads as is, while "ui/atlas" becomes "ui/atlas.tga" first.
				bool isExtSpecified = path.EndsWith(extension);
				result = bundlesLoadAll<T>(string.Format("{0}{1}{2}", path, isExtSpecified ? string.Empty : ".",
					isExtSpecified ? string.Empty : extension));

				if (result != null && result.Length > 0)
				{
					break;
				}
			}
			_log.mute = muted;

			return result;
		}

		private T[] bundlesLoadAll<T>(string path) where T : UnityEngine.Object
		{
			return resourceManagerGO.getResourceAll<T>(path);
		}

		private T bundlesLoad<T>(string path) where T : UnityEngine.Object
		{
			return resourceManagerGO.getResource<T>(path);
		}

		/// <summary>
		/// Awaitable result holder: the value is stored before the base signal, so waiters see it
		/// as soon as they are released.
		/// </summary>
		public class WaitForResult : WaitForSignal, ICoroutineResult<object>
		{
			public object result { get; private set; }

			public virtual void signal(object result)
			{
				this.result = result;
				signal();
			}
		}

		public ICoroutineResult<object> getResourceAsync(string path)
		{
			var task = new WaitForResult();

			// Returns at once; the coroutine completes the task later.
			_homeThread.executeCoroutine(loadResourceCoroutine(path, task));

			return task;
		}

		private IEnumerator loadResourceCoroutine(string path, WaitForResult task)
		{
			ResourceRequest requestLocal = Resources.LoadAsync(Storage.FileUtility.withoutExtension(path));

			yield return requestLocal;

			object result = requestLocal.asset;

			if (result == null)
			{
				// Returns null when no loaded bundle indexes the path, leaving the result null.
				AssetBundleRequest requestBundle = resourceManagerGO.getResourceAsync<UnityEngine.Object>(path);

				if (requestBundle != null)
				{
					yield return requestBundle;

					result = requestBundle.asset;
				}
			}

			logResult(result, path);

			// Also signalled with null, so a waiter sees a failed load as a null result.
			task.signal(result);
		}

		public List<T> GetAllAssetsAtPath<T>(string path) where T : UnityEngine.Object
		{
			List<T> result = new List<T>(Resources.LoadAll<T>(path));

			//check bundle
			if (result == null || result.Count == 0)
			{
				List<string> resourceNames = getAllAssetNames();

				for (int i = 0; i < resourceNames.Count; i++)
				{
					string name = resourceNames[i];

					// Substring match against the lowercased full asset names taken from the
					// bundle index.
					if (name.Contains(path))
					{
						result.Add(bundlesLoad<T>(name.Substring(BundleAssetsPath.Length)));
					}
				}
			}

			return result;
		}

		private void logResult(object result, string path)
		{
			if (result == null)
			{
				_log.LogErrorFormat(LogTag, "Can't load resource at path {0}", path);
			}
		}

		public bool checkBundle(string bundlePath, int version)
		{
			return resourceManagerGO.checkBundleCaching(bundlePath, version);
		}

		public void loadBundle(string bundlePath, int version, Action<string, string> onDone, Action<float, bool> onProgress)
		{
			error = String.Empty;
			string path = bundlePath;
			// The completion callback records the path and error before calling onDone, which must
			// not be null.
			resourceManagerGO.loadBundle(bundlePath, version, delegate(AssetBundle bundle, string error)
			{
				lastLoadedBundlePath = path;
				this.error = error;
				onDone(path, error);
			}, onProgress);
		}

		public ICoroutineInstruction loadBundleAsync(string bundlePath, int version, Action<float, bool> onProgress)
		{
			var state = new WaitForSignalWithError();

			// Any non-empty error marks the instruction as failed through signal(true) and is kept
			// in error.
			loadBundle(bundlePath, version, delegate (string b, string e)
			{
				if (String.IsNullOrEmpty(e))
				{
					state.signal();
				}
				else
				{
					error = e;
					state.signal(true);
				}
			}, onProgress);

			return state;
		}

		public void unloadBundle(string bundlePath, bool unloadAllObjects = false)
		{
			resourceManagerGO.unloadBundle(bundlePath, unloadAllObjects);
		}

		public List<string> getBundleNames()
		{
			return resourceManagerGO.getBundleNames();
		}

		public List<string> getAllAssetNames()
		{
			return resourceManagerGO.getAssetNames();
		}
	}

}
