/*
 * Downloads files from the configured file server into writable storage on a single background
 * thread fed by a locked queue. addTask and downloadFileAsync enqueue a task and start the worker
 * if it is not active. The worker drains the queue and stops itself when it finds the queue empty,
 * so the next enqueue starts a new thread. Results are reported through onTaskDone and
 * onTaskFailed on the home thread, keyed by server file name. downloadFileAsync returns a
 * coroutine instruction that becomes ready when the matching callback fires, and it records
 * failure in downloadAsyncFailed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Common;
using Core;
using Server;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using IODirectory = System.IO.Directory;

namespace Server.Auxiliary
{
    public class ResourceDownloader : IResourceDownloader
    {
        private readonly ILog _log;
        private readonly ISettings _settings;
        private readonly IWritableStorage _writableStorage;
        private readonly IHomeThreadHelper _homeThread;
        /// <summary>
        /// Current worker thread, replaced whenever the worker is restarted.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// True from worker start until the worker finds the queue empty or Dispose clears it; the
        /// enqueue path and the worker's empty check read it under the queue lock.
        /// </summary>
        private bool _active;
        private Queue<ResourceDownloadInfo> _downloadQueue = new Queue<ResourceDownloadInfo>();
        private const string LogTag = "ResourceDownloader";

        public ResourceDownloader(ILog log, ISettings settings, IWritableStorage writableStorage, IHomeThreadHelper homeThread)
        {
            _log = log;
            _settings = settings;
            _writableStorage = writableStorage;
            _homeThread = homeThread;
        }

        public Action<string> onTaskDone { get; set; }
        public Action<string> onTaskFailed { get; set; }
        /// <summary>
        /// Set by any DownloadState whose file failed and reset only at the start of
        /// downloadFileAsync, so with several async downloads in flight it reflects a failure of
        /// any of them since the last call.
        /// </summary>
        public bool downloadAsyncFailed { get; set; }
        public string lastError { get; private set; }

        /// <summary>
        /// Stops the loop after the current download. It joins only when called from another thread
        /// while the worker is running, and joining blocks until the download in progress finishes.
        /// </summary>
        public void Dispose()
        {
            _active = false;
            if (_thread != null && _thread != Thread.CurrentThread && _thread.ThreadState == ThreadState.Running)
            {
                _log.Log(LogTag, "Thread shutdown.");
                _thread.Join();
            }
        }

        /// <summary>
        /// Example: fileServer "F", directory "d", name "a.bin", version 3 gives "Fd/a.bin?v=3". No
        /// separator is inserted between fileServer and the directory.
        /// </summary>
        public string makeUrl(string serverBaseDirectory, string fileNameOnServer, int version)
        {
            return string.Format(
                "{0}{1}/{2}?v={3}",
                _settings.serverConfiguration.fileServer,
                serverBaseDirectory,
                fileNameOnServer,
                version);
        }

        public string fileNameInStorage(string fileName)
        {
            return IOPath.Combine(_writableStorage.writablePath, fileName);
        }

        public bool fileExistsInStorage(string fileName)
        {
            string path = fileNameInStorage(fileName);
            return IOFile.Exists(path);
        }

        public void addTask(string serverBaseDirectory, string fileNameOnServer, string fileNameOnClient, int version)
        {
            addTaskCheckThread(serverBaseDirectory, fileNameOnServer, fileNameOnClient, version);
        }

        public ICoroutineInstruction downloadFileAsync(string serverBaseDirectory, string fileNameOnServer, string fileNameOnClient, int version)
        {
            // Reset before enqueueing so the new wait starts with no recorded failure.
            downloadAsyncFailed = false;

            addTaskCheckThread(serverBaseDirectory, fileNameOnServer, fileNameOnClient, version);
            return new DownloadState(fileNameOnServer, this);
        }

        private ResourceDownloadInfo addTaskCheckThread(string serverBaseDirectory, string fileNameOnServer, string fileNameOnClient, int version)
        {
            ResourceDownloadInfo serverDataToUpdate = new ResourceDownloadInfo(serverBaseDirectory, fileNameOnServer, fileNameOnClient, version);
            // The enqueue and the active check share a lock with the worker's empty check, so a
            // task added just as the worker stops starts a new thread instead of sitting
            // unprocessed.
            lock (_downloadQueue)
            {
                _downloadQueue.Enqueue(serverDataToUpdate);
                if (!_active)
                {
                    _log.Log(LogTag, "Thread start.");

                    _active = true;
                    _thread = new Thread(worker);
                    _thread.Name = LogTag;
                    _thread.Start();
                }
            }

            return serverDataToUpdate;
        }

        /// <summary>
        /// Handles one task per iteration with a 1 ms pause between tasks.
        /// </summary>
        private void worker(Object parameter)
        {
            while (_active)
            {
                Thread.Sleep(1);
                lock (_downloadQueue)
                {
                    if (_downloadQueue.Count == 0)
                    {
                        _active = false;
                        return;
                    }
                }

                ResourceDownloadInfo task;
                // The lock was released after the first check, so the queue is checked again
                // before dequeuing.
                lock (_downloadQueue)
                {
                    if (_downloadQueue.Count == 0)
                        continue;

                    task = _downloadQueue.Dequeue();
                }

                string url = makeUrl(task.serverBaseDirectory, task.fileNameOnServer, task.version);
                string fileNameOnServer = task.fileNameOnServer;
                string fileNameOnClient = task.fileNameOnClient;
                _log.LogFormat(LogTag, "Downloading '{0}' to '{1}'...", url, fileNameOnClient);
                int downloadStatus;
                try
                {
                    // Exceptions other than WebException from downloadFile, such as errors
                    // creating the directory or writing the file, are caught here.
                    downloadStatus = downloadFile(url, fileNameInStorage(fileNameOnClient));
                }
                catch (Exception)
                {
                    _log.LogErrorFormat(LogTag, "Error downloading file '{0}'!", fileNameOnServer);
                    invokeOnTaskFailed(fileNameOnServer);
                    continue;
                }

                // 0 means the request failed without any HTTP response.
                if (downloadStatus == 0)
                {
                    _log.LogErrorFormat(LogTag, "I/O error when downloading '{0}'!", fileNameOnServer);
                    invokeOnTaskFailed(fileNameOnServer);
                }
                else if (downloadStatus != 200)
                {
                    _log.LogErrorFormat(LogTag, "Error when downloading '{0}'! ({1})", fileNameOnServer, downloadStatus);
                    invokeOnTaskFailed(fileNameOnServer);
                }
                else
                {
                    _log.LogFormat(LogTag, "File '{0}' received.", fileNameOnClient);
                    invokeOnTaskDone(fileNameOnServer);
                }
            }
            // Reached only when Dispose cleared _active from elsewhere; the empty-queue exit
            // returns earlier.
            Dispose();
        }

        /// <summary>
        /// Checks the handler once on the worker to avoid posting, and again on the home thread
        /// because handlers such as a DownloadState may unsubscribe before the posted action runs.
        /// </summary>
        private void invokeOnTaskDone(string fileNameOnServer)
        {
            if (onTaskDone != null)
            {
                _homeThread.execute(x =>
                {
                    if (onTaskDone != null)
                    {
                        onTaskDone(fileNameOnServer);
                    }
                });
            }
        }

        private void invokeOnTaskFailed(string fileNameOnServer)
        {
            // lastError is written on the worker thread before the callback is posted.
            lastError = string.Format("Error downloading '{0}'", fileNameOnServer);
            if (onTaskFailed != null)
            {
                _homeThread.execute(x =>
                {
                    if (onTaskFailed != null)
                    {
                        onTaskFailed(fileNameOnServer);
                    }
                });
            }
        }

        private static void createDirectoryForFile(string filePath)
        {
            string directory = IOPath.GetDirectoryName(filePath);
            IODirectory.CreateDirectory(directory);
        }

        /// <summary>
        /// Returns 200 after the whole body has been copied into target, which is created or
        /// overwritten. Any other status is returned without touching the file, and 0 is returned
        /// when a WebException carries no response. The target directory is created first.
        /// </summary>
        private int downloadFile(string sourceUrl, string target)
        {
            createDirectoryForFile(target);
            WebRequest request = WebRequest.Create(sourceUrl);
            request.Method = "GET";
            int responseCode = 0;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    responseCode = (int)response.StatusCode;
                    if (responseCode != 200)
                    {
                        return responseCode;
                    }
                    using (System.IO.Stream input = response.GetResponseStream())
                    {
                        using (System.IO.FileStream output = IOFile.Create(target))
                        {
                            Utils.copyStreamTo(input, output);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // An error status such as 404 arrives as a WebException with a response; the
                // status is read and the response is closed.
                HttpWebResponse errorResp = (HttpWebResponse)ex.Response;
                if (errorResp != null)
                {
                    responseCode = (int)errorResp.StatusCode;
                    errorResp.Close();
                }
            }

            return responseCode;
        }

        /// <summary>
        /// Matches results by server file name, so two waiters for the same name both finish on its
        /// first result. Each waiter unsubscribes after its first match.
        /// </summary>
        private class DownloadState : ICoroutineInstruction
        {
            private readonly string _waitingForFile;
            private readonly ResourceDownloader _downloader;

            public DownloadState(string waitingForFile, ResourceDownloader downloader)
            {
                _waitingForFile = waitingForFile;
                _downloader = downloader;
                _downloader.onTaskDone += onTaskDoneHandler;
                _downloader.onTaskFailed += onTaskFailedHandler;
            }

            public bool ready { get; private set; }

            private void shutdown()
            {
                _downloader.onTaskDone -= onTaskDoneHandler;
                _downloader.onTaskFailed -= onTaskFailedHandler;
            }

            public void onTaskDoneHandler(string fileName)
            {
                if (_waitingForFile != fileName)
                    return;

                ready = true;
                shutdown();
            }

            public void onTaskFailedHandler(string fileName)
            {
                if (_waitingForFile != fileName)
                    return;

                ready = true;
                // Marks the instruction ready on failure as well, so the coroutine resumes and
                // must read downloadAsyncFailed to tell the two outcomes apart.
                _downloader.downloadAsyncFailed = true;
                shutdown();
            }
        }
    }

    /// <summary>
    /// One queued download: where to fetch the file, which version, and the storage path relative
    /// to writable storage.
    /// </summary>
    class ResourceDownloadInfo
    {
        public string fileNameOnClient;
        public string fileNameOnServer;
        public string serverBaseDirectory;
        public int version;

        public ResourceDownloadInfo(string serverBaseDirectory, string fileNameOnServer, string fileNameOnClient, int version)
        {
            this.fileNameOnClient = fileNameOnClient;
            this.fileNameOnServer = fileNameOnServer;
            this.serverBaseDirectory = serverBaseDirectory;
            this.version = version;
        }
    }

}
