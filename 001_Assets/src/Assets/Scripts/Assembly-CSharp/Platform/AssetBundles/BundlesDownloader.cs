/*
 * Downloads and loads the asset bundles for a level part through coroutines on the home thread.
 * init copies the server's map of bundles to revisions and starts the coroutines. loadBundlesPart
 * queues the part's unloaded bundles plus the locale's fonts bundle. The coroutines drain that
 * shared queue, load each bundle through ResourceManager and report progress. waitForTasks
 * completes once every queued bundle has been handled, whether it loaded or failed.
 */
using Core;
using Data;
using Platform.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Platform.AssetBundles
{
    public class BundlesDownloader : IBundlesDownloader, IDisposable
    {
        private const string LogTag = "BundlesDownloader";

        private const int DefaultDownloadThreadCount = 1;

        public const string FontsBundleLevel = "fonts";
        public const string BundlesBasePath = "s/bundles/Android/";

        public event Action<string, float, bool, bool> onProgress;

        public bool isError{ get; private set;}
        /// <summary>
        /// True only after at least one bundle has loaded and no queued bundle is left; a part
        /// whose bundles all fail stays false.
        /// </summary>
        public bool isLoaded { get { return _loadedBundles.Count > 0 && _remainTaskCount == 0; } }
        public List<string> filesToLoad { get; private set; }
        public List<string> downloadedFiles { get; private set; }

        private readonly ILog _log;
        private readonly IAssetsCatalogue _assetsCatalogue;
        private readonly IResourceManager _resourceManager;
        private readonly IHomeThreadHelper _homeThread;

        /// <summary>
        /// Server paths, prefixed with BundlesBasePath, mapped to revisions; a bundle absent from
        /// this map cannot be loaded.
        /// </summary>
        private Dictionary<string, int> _bundlesOnServer;
        /// <summary>
        /// Counts queued bundles not yet handled. It is also decremented for failures and missing
        /// bundles, so waiting ends even when loading fails.
        /// </summary>
        private int _remainTaskCount;
        private bool _active;
        private int bundlesToLoadCount;

        private HashSet<string> _loadedBundles = new HashSet<string>();
        private Queue<string> _tasks = new Queue<string>();

        private List<ICoroutineState> _coroutineCycle = new List<ICoroutineState>();
        private int _currentDownloadThreadCount = DefaultDownloadThreadCount;

        public BundlesDownloader(
            ILog log,
            IAssetsCatalogue assetsCatalog,
            IResourceManager resourceManager,
            IHomeThreadHelper homeThread)
        {
            _log = log;
            _assetsCatalogue = assetsCatalog;
            _resourceManager = resourceManager;
            _homeThread = homeThread;
        }

        public void Dispose()
        {
            // The coroutines see this on their next frame and leave their loops.
            _active = false;
        }

        public void init(IDictionary<string, int> bundlesOnServer)
        {
            isError = false;

            _bundlesOnServer = new Dictionary<string, int>(bundlesOnServer);

            _active = true;

            // Restarts the loading coroutines with a single worker.
            setDownloadCoroutineThreads(DefaultDownloadThreadCount);
        }

        public void setDownloadCoroutineThreads(int newCount)
        {
            // Every running coroutine is cancelled before the new set starts, so exactly newCount
            // run after the call.
            for (int i = _coroutineCycle.Count - 1; i >= 0; i--)
            {
                if (_coroutineCycle[i] != null)
                {
                    _coroutineCycle[i].cancel();
                }
            }
            _coroutineCycle.Clear();

            _currentDownloadThreadCount = newCount;

            for (int i = 0; i < _currentDownloadThreadCount; i++)
            {
                // Each coroutine runs its own mainCycle, and all of them take work from the same
                // _tasks queue.
                _coroutineCycle.Add(_homeThread.executeCoroutine(mainCycle()));
            }
        }

        public int loadBundlesPart(string bundlesPart)
        {
            // Bundles already loaded are filtered out, so asking for a part again queues only what
            // is new.
            List<string> bundles = _assetsCatalogue.bundlesForLevel(bundlesPart)
                .Where(x => !_loadedBundles.Contains(x))
                .ToList();

            string currentLocale = (TheGame.ioc.getClass<ILocalization>()).currentLocale;
            if (!string.IsNullOrEmpty(currentLocale))
            {
                // The fonts bundle for the current locale, e.g. "fonts/ru" under level fonts, is
                // added when the catalogue lists it.
                string fontsBundle = _assetsCatalogue.getBundle(
                    FontsBundleLevel, string.Format("{0}/{1}", FontsBundleLevel, currentLocale.ToLower()));
                if (!string.IsNullOrEmpty(fontsBundle) && !_loadedBundles.Contains(fontsBundle))
                {
                    bundles.Add(fontsBundle);
                }
            }

            // downloadedFiles holds the server paths of bundles not in cache; filesToLoad holds
            // those of every bundle the server knows.
            downloadedFiles = getBundlesToDownload(bundles, true);
            filesToLoad = getBundlesToDownload(bundles, false);

            // Bundles that need a download are queued before cached ones, matched by substring of
            // the server path.
            List<string> downloadedBundles = bundles.FindAll(bundle => downloadedFiles.Find(downloadedBundle => downloadedBundle.Contains(bundle)) != null);
            downloadedBundles.Sort(bundlePathsComparer);
            foreach (string bundle in downloadedBundles)
            {
                _tasks.Enqueue(bundle);
            }

            var notDownloadBundles = bundles.FindAll(bundle => downloadedFiles.Find(downloadedBundle => downloadedBundle.Contains(bundle)) == null);
            notDownloadBundles.Sort(bundlePathsComparer);
            foreach (string bundle in notDownloadBundles)
            {
                _tasks.Enqueue(bundle);
            }
            // Both counters are set to the whole queue, which includes any bundles left from an
            // earlier unfinished call.
            _remainTaskCount = _tasks.Count;
            bundlesToLoadCount = _tasks.Count;

            if (downloadedFiles.Count > 0)
                Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_bundles, "part/pd", bundlesPart, "status/pd", "dl_start");

            _log.LogFormat(LogTag, "Added {0} bundles to download", downloadedFiles.Count);

            // The count includes bundles missing on the server, which getBundlesToDownload
            // skipped.
            return bundles.Count;
        }

        /// <summary>
        /// Orders paths so fonts come first and the rest follow by string comparison; e.g. for
        /// "fonts/en" against "base/a", firstIsFonts is true, true.CompareTo(false) is 1, and -1 is
        /// returned, so fonts sort first.
        /// </summary>
        private static int bundlePathsComparer(string path1, string path2)
        {
            // гарантируем, что в первую очередь загрузятся шрифты
            bool firstIsFonts  = path1.StartsWith(FontsBundleLevel);
            bool secondIsFonts = path2.StartsWith(FontsBundleLevel);

            if (firstIsFonts ^ secondIsFonts)
            {
                return -firstIsFonts.CompareTo(secondIsFonts);
            }

            // при прочих равных - сортируем во избежание нарушения порядка очереди
            return path1.CompareTo(path2);
        }

        public ICoroutineInstruction waitForTasks()
        {
            return new WaitForCondition(() => _remainTaskCount == 0);
        }

        private IEnumerator mainCycle()
        {
            _log.Log(LogTag, "Work");

            // Each coroutine has its own ResourceManager, so error reflects only this coroutine's
            // last load.
            ResourceManager resourceManager = new ResourceManager(_log, _homeThread);

            while (_active)
            {
                // Yields one frame per pass, so an idle loop gives up control every frame.
                yield return null;

                if (_tasks.Count == 0)
                    continue;

                _log.LogFormat(LogTag, "There are {0} bundles to load", bundlesToLoadCount);

                while (_tasks.Count > 0)
                {
                    string localBundlePath = _tasks.Dequeue();
                    string serverBundlePath = FileUtility.appendToPath(BundlesBasePath, localBundlePath);

                    // Marks whether this bundle needed a download, for the progress callback.
                    bool isDownload = downloadedFiles.Find(bundle => bundle.Contains(localBundlePath)) != null;

                    bool lastBundleIsLocal = false;

                    int bundleRevision;
                    if (!_bundlesOnServer.TryGetValue(serverBundlePath, out bundleRevision))
                    {
                        _log.LogErrorFormat(LogTag, "Bundle {0} was not found on server!", serverBundlePath);
                        isError = true;
                        // A bundle missing on the server counts as handled and sets isError, so
                        // waitForTasks can still finish.
                        _remainTaskCount--;
                        continue;
                    }

                    _log.LogFormat(LogTag, "Loading bundle {0}:{1}", serverBundlePath, bundleRevision);

                    // The coroutine waits here until the load ends; meanwhile the callback
                    // forwards progress and remembers whether the bundle came from local storage.
                    yield return resourceManager.loadBundleAsync(serverBundlePath, bundleRevision, (progress, isLocalBundle) =>
                    {
                        if (onProgress != null)
                        {
                            onProgress(localBundlePath, progress, isDownload, isLocalBundle);
                        }

                        lastBundleIsLocal = isLocalBundle;
                    });

                    if (!string.IsNullOrEmpty(resourceManager.error))
                    {
                        isError = true;
                    }
                    else
                    {
                        _loadedBundles.Add(localBundlePath);
                    }

                    _remainTaskCount--;

                    if (onProgress != null)
                    {
                        // A final progress of 1 is reported for every bundle, including a failed
                        // one.
                        onProgress(localBundlePath, 1, isDownload, lastBundleIsLocal);
                    }
                }
            }
        }

        private List<string> getBundlesToDownload(List<string> bundles, bool notInCache)
        {
            List<string> result = new List<string>();

            _log.LogFormat(LogTag, "Check {0} bundles in cache", bundles.Count);

            bool isCached = false;

            for (int i = 0; i < bundles.Count; i++)
            {
                string serverBundlePath = FileUtility.appendToPath(BundlesBasePath, bundles[i]);

                int revision;
                if (!_bundlesOnServer.TryGetValue(serverBundlePath, out revision))
                {
                    _log.LogErrorFormat(LogTag, "Bundle {0} was not found on server!", serverBundlePath);
                    continue;
                }

                isCached = _resourceManager.checkBundle(serverBundlePath, revision);
                // With notInCache true only uncached bundles are kept; with false every bundle
                // found on the server is kept.
                if ((notInCache && isCached == false) || notInCache == false)
                {
                    result.Add(serverBundlePath);
                }
                _log.LogFormat(LogTag, "Bundle {0} {1} in cache!", serverBundlePath, isCached ? string.Empty : "not");
            }

            return result;
        }
    }
}
