using System;
using Data.Server;

namespace Game
{
    /// <summary>
    /// Задачи проверки состояния на сервере к заданному времени сервера (по одной на идентификатор).
    /// </summary>
    public interface IModelsScheduleUpdater
    {
        void sheduleTask(string taskId, long serverTimestamp, Func<SMBase> getCheckAction, Action onDone);
        void cancelTask(string taskId);
        void cancelAll();
    }
}
