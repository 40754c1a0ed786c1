using System;
using System.Collections.Generic;

namespace Server.Auxiliary
{
    /// <summary>
    /// Загрузка набора файлов ресурсов: fill отбирает устаревшие, launch загружает их (с повторами при ошибке).
    /// </summary>
    public interface IBulkDownload
    {
        int retryCount { get; set; }
        bool isError { get; }
        Action<float> onProgress { get; set; }

        List<BulkDownloaderTask> fill(List<BulkDownloaderTask> tasks);
        ICoroutineInstruction launch();
    }
}
