/*
 * Declares access to game assets from Resources and from downloaded bundles, synchronously or
 * through coroutine results. It covers bundle checks, loading and unloading by path and version,
 * with completion and progress callbacks. It also exposes cache clearing, name listings, resource
 * revision maps, the last loaded bundle path and an error string.
 */
using System;
using System.Collections.Generic;

namespace Platform
{
	/// <summary>
	/// Ресурсы игры: из Resources и из скачанных бандлов
	/// </summary>
	public interface IResourceManager
	{
		string lastLoadedBundlePath { get; }
		string error { get; }
		Dictionary<string, string> bundleResources { get; }
		Dictionary<string, string> localResourceRevisions { get; }

		void clearCache();
		T getResource<T>(string path) where T : UnityEngine.Object;
		T[] getResourceAll<T>(string path) where T : UnityEngine.Object;
		ICoroutineResult<object> getResourceAsync(string path);
		List<T> GetAllAssetsAtPath<T>(string path) where T : UnityEngine.Object;
		bool checkBundle(string bundlePath, int version);
		void loadBundle(string bundlePath, int version, Action<string, string> onDone, Action<float, bool> onProgress);
		ICoroutineInstruction loadBundleAsync(string bundlePath, int version, Action<float, bool> onProgress);
		void unloadBundle(string bundlePath, bool unloadAllObjects = false);
		List<string> getBundleNames();
		List<string> getAllAssetNames();
	}
}
