/*
 * Downloads a set of files through an IResourceDownloader and keeps a catalog of each file's
 * revision, persisted as files.txt in writable storage. A file is downloaded when it is missing
 * locally or when its catalog revision differs from the requested one. download queues the files,
 * and the downloader's done and failed events then drive progress, per-file retries and the final
 * onDone; files that finally fail end up in filesWithError. The in-memory catalog is updated as
 * files arrive but is written only when saveCurrentVersions is called. Calling fill and then
 * launch runs the same path without folder remapping.
 */
using System.Collections.Generic;
using System;
using System.Text;

namespace Server.Auxiliary
{
    public class BulkDownload : IBulkDownload, IDisposable
    {
        public BulkDownload(IResourceDownloader resourceDownloader, IWritableStorage storage)
        {
            _resourceDownloader = resourceDownloader;
            _storage = storage;

            _resourceDownloader.onTaskDone     += onFileDownloadedHandler;
            _resourceDownloader.onTaskFailed   += onFileFailedHandler;

            readVersions();
        }

        /// <summary>
        /// Names of files that failed after all retries. It is null before the first download and
        /// reset at the start of each one.
        /// </summary>
        public List<string> filesWithError { get; private set; }

        //Файлы, которые были успешно загружены
        public List<BulkDownloaderTask> versionsList
        {
            get
            {
                // Returns the live catalog list, not a copy. It holds the entries loaded from
                // files.txt plus the revisions updated during this session.
                return _catalog;
            }
        }

        public Action onDone { get; set; }
        
        public Action<float> onProgress { get; set; }

        /// <summary>
        /// Extra attempts allowed per file after its first failure. Retries happen only in runs
        /// started through launch, which creates the retry counters.
        /// </summary>
        public int retryCount { get; set; }

        public bool isError { get { return filesWithError != null && filesWithError.Count > 0; } }

        public List<BulkDownloaderTask> fill(List<BulkDownloaderTask> tasks)
        {
            // Null tasks are dropped, and the filter uses no folder mapping, to match what launch
            // downloads.
            _filledTasks = tasks.FindAll(task => task != null && shouldUpdate(task, NoFolders));
            return _filledTasks;
        }

        public ICoroutineInstruction launch()
        {
            // Fresh retry counters for this run. Without launch, _retries stays null and failed
            // files are not retried.
            _retries = new Dictionary<string, int>();
            return downloadAsync(_filledTasks, NoFolders);
        }

        public void Dispose()
        {
            _resourceDownloader.onTaskDone -= onFileDownloadedHandler;
            _resourceDownloader.onTaskFailed -= onFileFailedHandler;
        }

        private void readVersions()
        {
            // An empty file or a null parse result leaves an empty catalog, so later lookups can
            // rely on a non-null list.
            _catalog = null;
            //read from persistant
            var file = _storage.readText(CatalogFile);
            if (!String.IsNullOrEmpty(file))
            {
                _catalog = BulkDownloaderTaskParser.deserialize(file);
            }

            if (_catalog == null)
            {
                _catalog = new List<BulkDownloaderTask>();
            }
        }

        public void saveCurrentVersions(List<BulkDownloaderTask> currentFileVersions)
        {
            // Writes exactly the list it is given, which may differ from the in-memory catalog.
            var serializedText = BulkDownloaderTaskParser.serialize(currentFileVersions);
            var bytes = System.Text.Encoding.UTF8.GetBytes(serializedText);
            _storage.writeFile(CatalogFile, bytes);
        }
        
        private static BulkDownloaderTask findTaskByName(List<BulkDownloaderTask> tasks, string name)
        {
            return tasks.Find(x => x.fileName == name);
        }

        public void download(List<BulkDownloaderTask> filesToDownload, Dictionary<string, string> resourceFoldersFilter)
        {
            invokeOnProgress(0f);
            filesWithError = new List<string>();
            // The downloader callbacks take the same lock in processIncomingFile before they touch
            // _filesList.
            lock (syncObject)
            {
                _filesList = new List<BulkDownloaderTask>();
                _resourceFoldersFilter = resourceFoldersFilter;
                for (int i = 0; i < filesToDownload.Count; ++i)
                {
                    var task = filesToDownload[i];
                    if (!shouldUpdate(task, resourceFoldersFilter))
                    {
                        continue;
                    }
                    _filesList.Add(task);
                }

                _totalFiles = _filesList.Count;

                // With nothing to fetch, progress jumps to 1 and onDone fires synchronously,
                // before download returns.
                if (_totalFiles == 0)
                {
                    invokeOnProgress(1.0f);
                    invokeOnDone();
                    return;
                }

                for (int i = 0; i < _filesList.Count; ++i)
                {
                    var task = _filesList[i];
                    // Local paths are built with the folder filter. The same filter is kept in
                    // _resourceFoldersFilter so that retries build identical paths.
                    var localPath = TaskUtils.transformToLocalPath(task.fileName, resourceFoldersFilter);
                    _resourceDownloader.addTask(task.serverBaseDirectory, task.fileName, localPath, task.fileRevision);
                }
            }
        }
        
        public ICoroutineInstruction downloadAsync(List<BulkDownloaderTask> filesToDownload, Dictionary<string, string> resourceFoldersFilter)
        {
            // The waiter subscribes to onDone before download runs, so a synchronous completion on
            // an empty list still signals it.
            var waiter = new WaitForDone(this);
            download(filesToDownload, resourceFoldersFilter);
            return waiter;
        }
        
        private class WaitForDone : WaitForSignal
        {
            private BulkDownload _parent;

            public WaitForDone(BulkDownload parent)
            {
                _parent = parent;
                _parent.onDone += onDone;
            }

            public void shutdown()
            {
                _parent.onDone -= onDone;
            }

            /// <summary>
            /// Unsubscribes after signalling, so each waiter is signalled once and ignores later
            /// runs.
            /// </summary>
            public void onDone()
            {
                signal();
                shutdown();
            }
        }

        private bool shouldUpdate(BulkDownloaderTask downloadTask, Dictionary<string, string> resourcesBaseFolders)
        {
            var localPath = TaskUtils.transformToLocalPath(downloadTask.fileName, resourcesBaseFolders);
            // A file that is missing locally always needs downloading, whatever the catalog says.
            if (!_resourceDownloader.fileExistsInStorage(localPath))
            {
                return true;
            }
            var task = findTaskByName(_catalog, downloadTask.fileName);
            // A file present locally but absent from the catalog gets revision -1, so it is
            // fetched unless the requested revision is also -1.
            var localVersion = task == null ? (-1) : task.fileRevision;
            return localVersion != downloadTask.fileRevision;
        }
        
        private void processIncomingFile(string fileNameOnServer, bool error)
        {
            lock (syncObject)
            {
                // Callbacks that arrive before any download, or for names not in the current list,
                // are ignored.
                if (_filesList == null)
                {
                    return;
                }
                var downloaded = findTaskByName(_filesList, fileNameOnServer);
                if (downloaded == null)
                {
                    return;
                }
                if (!error)
                {
                    var serverVersion = downloaded.fileRevision;
                    var catalogVersion = findTaskByName(_catalog, fileNameOnServer);
                    if (catalogVersion == null)
                    {
                        // A new catalog entry copies the task; an existing entry only has its
                        // revision updated.
                        catalogVersion = new BulkDownloaderTask(downloaded);
                        _catalog.Add(catalogVersion);
                    }
                    catalogVersion.fileRevision = serverVersion;
                }
                else
                {
                    filesWithError.Add(fileNameOnServer);
                }
                
                // Each file leaves the pending list exactly once, whether it succeeded or failed.
                _filesList.Remove(downloaded);
            }
            
            updateProgress();

            // onDone fires after the last pending file, even when some files failed; check isError
            // afterwards.
            if (_filesList.Count == 0)
            {
                invokeOnDone();
            }
        }

        private void onFileFailedHandler(string fileNameOnServer)
        {
            var failed = _filesList == null ? null : findTaskByName(_filesList, fileNameOnServer);
            int retries = 0;
            if (_retries != null) _retries.TryGetValue(fileNameOnServer, out retries);
            // Example: with retryCount 2, a file is re-queued after its first and second failures
            // and recorded as an error on the third.
            if (failed != null && _retries != null && retries < retryCount)
            {
                _retries[fileNameOnServer] = retries + 1;
                var localPath = TaskUtils.transformToLocalPath(failed.fileName, _resourceFoldersFilter);
                _resourceDownloader.addTask(failed.serverBaseDirectory, failed.fileName, localPath, failed.fileRevision);
                return;
            }
            processIncomingFile(fileNameOnServer, true);
        }

        private void onFileDownloadedHandler(string fileNameOnServer)
        {
            processIncomingFile(fileNameOnServer, false);
        }

        private void updateProgress()
        {
            // Fraction of files finished: with 4 files in total and 1 left, it reports 0.75.
            // _totalFiles is non-zero here because download returns early when it is zero.
            var progress = 1.0f * (_totalFiles - _filesList.Count)/_totalFiles;
            invokeOnProgress(progress);
        }

        private void invokeOnDone()
        {
            if (onDone != null)
            {
                onDone();
            }
        }

        private void invokeOnProgress(float progress)
        {
            if (onProgress != null)
            {
                onProgress(progress);
            }
        }

        private const string CatalogFile = "files.txt";
        
        private readonly IResourceDownloader _resourceDownloader;
        private readonly IWritableStorage _storage;

        private List<BulkDownloaderTask> _catalog;
        private List<BulkDownloaderTask> _filesList;
        
        private int _totalFiles;
        private List<BulkDownloaderTask> _filledTasks;
        private Dictionary<string, int> _retries;
        private Dictionary<string, string> _resourceFoldersFilter;
        /// <summary>
        /// Empty mapping used by fill and launch, so local paths are derived without any folder
        /// remapping.
        /// </summary>
        private static readonly Dictionary<string, string> NoFolders = new Dictionary<string, string>();
        private Object syncObject = new object();
    }
}
