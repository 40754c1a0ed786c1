/*
 * One-shot delayed calls driven by tickTack. schedule stores a task due at now plus the delay.
 * Each tickTack moves due tasks out of the list under a lock, then runs them after releasing it,
 * logging any exception so one failing callback does not stop the rest. reset re-arms a task from
 * the current time and re-adds it if it already fired or was removed.
 */
using Platform;
using System;
using System.Collections.Generic;

/// <summary>
/// Один из многих вариантов имплементации шедулера, в котором есть
/// аннулирование после исполнения и сброс отсчитываемого таймаута.
/// </summary>
public class GameScheduler : IScheduler, Core.ITicktackable
{
    private LazyInjection<ILog> _log = new LazyInjection<ILog>();

    private IPlatformStuff _platformStuff;

    /// <summary>
    /// Holds pending tasks only; a task leaves this list when it fires or is removed.
    /// </summary>
    private List<ISchedulerTask> _tasks = new List<ISchedulerTask>();

    public GameScheduler(IPlatformStuff platformStuff)
    {
        _platformStuff = platformStuff;
    }

    public ISchedulerTask schedule(int millisecondsFromNow, Action<object> method, object parameter)
    {
        var task = new Task()
        {
            method = method,
            parameter = parameter,
            timeout = millisecondsFromNow,
            timeToExecute = _platformStuff.now + TimeSpan.FromMilliseconds(millisecondsFromNow)
        };

        lock (_tasks)
        {
            _tasks.Add(task);
        }

        return task;
    }

    public void reset(ISchedulerTask task, int timeout)
    {
        ((Task)task).timeout = timeout;
        task.timeToExecute = _platformStuff.now + TimeSpan.FromMilliseconds(task.timeout);
        if (!_tasks.Contains(task))
        {
            lock (_tasks)
            {
                _tasks.Add(task);
            }
        }
    }

    public void remove(ISchedulerTask task)
    {
        lock (_tasks)
        {
            _tasks.Remove(task);
        }
    }

    /// <summary>
    /// Milliseconds left before the task is due, measured from now; the value is negative once
    /// overdue, e.g. -200 when the task was due 200 ms ago.
    /// </summary>
    public int until(ISchedulerTask task)
    {
        return (int)(task.timeToExecute - _platformStuff.now).TotalMilliseconds;
    }

    /// <summary>
    /// Reused buffer of due tasks. Callbacks run from it, so a callback that schedules or resets
    /// tasks changes _tasks rather than the list being walked.
    /// </summary>
    private List<ISchedulerTask> _tasksToExecute = new List<ISchedulerTask>();
    public void tickTack()
    {
        if (_tasks.Count == 0)
            return;

        lock (_tasks)
        {
            int i = 0;
            while (i < _tasks.Count)
            {
                var task = _tasks[i];
                if (task.timeToExecute <= _platformStuff.now)
                {
                    _tasksToExecute.Add(task);
                    // RemoveAt leaves i unchanged, so the element shifted into slot i is checked
                    // next.
                    _tasks.RemoveAt(i);
                }
                else
                    ++i;
            }
        }

        for (int i = 0; i < _tasksToExecute.Count; ++i)
        {
            var task = _tasksToExecute[i];
            try
            {
                task.method(task.parameter);
            }
            catch (Exception ex)
            {
                _log.instance.LogErrorFormat("GameScheduler", "Error on execute: {0}", ex.ToString());
            }
        }
        _tasksToExecute.Clear();
    }

    private class Task : ISchedulerTask
    {
        public Action<object> method
        {
            get; set;
        }

        public object parameter
        {
            get; set;
        }

        public int timeout
        {
            get; set;
        }

        public DateTime timeToExecute
        {
            get; set;
        }
    }
}
