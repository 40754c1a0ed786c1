/*
 * Declares scheduling, timer, ship factory and read-only storage contracts. IScheduler and ITimer
 * both extend Core.ITicktackable, so either can be registered with an ITickTackManager. schedule
 * returns an ISchedulerTask handle, and reset, remove and until take that handle back; parameter
 * defaults to null.
 */
using System;


public interface IScheduler : Core.ITicktackable
{
    ISchedulerTask schedule(int millisecondsFromNow, Action<object> method, object parameter = null);

    void reset(ISchedulerTask task, int timeout);
    void remove(ISchedulerTask task);

    int until(ISchedulerTask task);
}


public interface ISchedulerTask
{
    Action<object> method { get; }
    object parameter { get; }
    int timeout { get; }
    DateTime timeToExecute { get; set; }
}


public interface IShipFactory
{
    UnityEngine.GameObject createShip(UnityEngine.GameObject shipControl, string shipName);
}

public interface IStorage
{
    byte[] readFile(string fileName);
    string readText(string fileName);

    bool fileExists(string fileName);
}


public interface ITimer : Core.ITicktackable
{
    ITimerTask create(int intervalInMilliseconds, bool autostart, Action<ITimerTask> method);
    /// <summary>
    /// Takes an existing task to synchronize to in place of an interval in milliseconds.
    /// </summary>
    ITimerTask create(ITimerTask syncTo, bool autostart, Action<ITimerTask> method);

    /// <summary>
    /// Unlike create, has no autostart argument.
    /// </summary>
    ITimerTask createExecute(int intervalInMilliseconds, Action<ITimerTask> method);

    void remove(ITimerTask task);
}


public interface ITimerTask
{
    Action<ITimerTask> method { get; }
    object parameter { get; set; }
    DateTime timeToExecute { get; set; }

    bool active { get; }

    double interval { get; set; }

    ITimer timer { get; }

    void start();
    void stop();
    void suspend();
}
