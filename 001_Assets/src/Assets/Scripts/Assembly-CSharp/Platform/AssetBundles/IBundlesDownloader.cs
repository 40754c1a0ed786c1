/*
 * Interface for downloading asset bundles in parts: init takes a map of bundle names to integers,
 * loadBundlesPart starts one part and returns an int, and waitForTasks gives an instruction to
 * wait on.
 */
using System;
using System.Collections.Generic;

namespace Platform.AssetBundles
{
    // Загрузчик бандлов: по частям (уровням каталога), с прогрессом
    public interface IBundlesDownloader
    {
        event Action<string, float, bool, bool> onProgress;

        bool isError { get; }
        bool isLoaded { get; }

        List<string> filesToLoad { get; }
        List<string> downloadedFiles { get; }

        void init(IDictionary<string, int> bundlesOnServer);

        void setDownloadCoroutineThreads(int newCount);

        int loadBundlesPart(string bundlesPart);

        ICoroutineInstruction waitForTasks();
    }
}
