using System;

namespace Server.Auxiliary
{
    /// <summary>
    /// Загрузка файлов ресурсов с сервера в хранилище клиента (в своём потоке).
    /// </summary>
    public interface IResourceDownloader : IDisposable
    {
        Action<string> onTaskDone { get; set; }
        Action<string> onTaskFailed { get; set; }
        string lastError { get; }

        bool fileExistsInStorage(string fileName);
        void addTask(string serverBaseDirectory, string fileNameOnServer, string fileNameOnClient, int version);
    }
}
