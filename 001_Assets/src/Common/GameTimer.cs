/*
 * Repeating timers driven by tickTack. Each task has an interval and a next due time. On every
 * tick, each active due task gets its next time set to now plus its interval, and its callback
 * then runs outside the lock. Tasks stay in the list after firing until stop or remove takes them
 * out; suspend only pauses them.
 */
using Platform;
using System;
using System.Collections.Generic;

public class GameTimer : ITimer, Core.ITicktackable
{
    private IPlatformStuff _platformStuff;

    public GameTimer(IPlatformStuff platformTime)
    {
        _platformStuff = platformTime;
    }

    public DateTime calculateNextTime(double intervalInMilliseconds)
    {
        return _platformStuff.now + TimeSpan.FromMilliseconds(intervalInMilliseconds);
    }

    public ITimerTask createExecute(int intervalInMilliseconds, Action<ITimerTask> method)
    {
        // The callback runs once at creation and then every interval after that.
        var task = innerCreate(method, true, intervalInMilliseconds, calculateNextTime(intervalInMilliseconds));
        task.method(task);
        return task;
    }

    public ITimerTask create(int intervalInMilliseconds, bool autostart, Action<ITimerTask> method)
    {
        return innerCreate(method, autostart, intervalInMilliseconds, calculateNextTime(intervalInMilliseconds));
    }

    public ITimerTask create(ITimerTask syncTo, bool autostart, Action<ITimerTask> method)
    {
        // Copies the interval and next due time, so both tasks fire in the same tick.
        return innerCreate(method, autostart, syncTo.interval, syncTo.timeToExecute);
    }

    private ITimerTask innerCreate(Action<ITimerTask> method, bool autostart, double interval, DateTime timeToExecute)
    {
        var task = new Task(this)
        {
            method = (Action<ITimerTask>)method,
            active = autostart,
            interval = interval,
            timeToExecute = timeToExecute
        };

        lock (tasks_)
        {
            tasks_.Add(task);
        }
        return task;
    }

    public void remove(ITimerTask task)
    {
        lock (tasks_)
        {
            tasks_.Remove(task);
        }
    }

    private List<ITimerTask> tasks_ = new List<ITimerTask>();
    private List<ITimerTask> _tasksToExecute = new List<ITimerTask>();
    public void tickTack()
    {
        if (tasks_.Count == 0)
            return;

        lock (tasks_)
        {
            int i = 0;
            while (i < tasks_.Count)
            {
                var task = tasks_[i];
                if (task.active && task.timeToExecute <= _platformStuff.now)
                {
                    _tasksToExecute.Add(task);
                    // The next time counts from now, not from the missed time, so a late tick
                    // shifts every later one; e.g. a 1000 ms task due at 10.0 s but ticked at 10.3
                    // s next fires at 11.3 s.
                    task.timeToExecute = calculateNextTime(task.interval);
                    ++i;
                }
                else
                    ++i;
            }
        }

        // Callbacks run from the collected list after the lock is released, so a callback can add
        // or remove tasks without altering the list being scanned.
        for (int i = 0; i < _tasksToExecute.Count; ++i)
        {
            var task = _tasksToExecute[i];
            task.method(task);
        }
        _tasksToExecute.Clear();
    }

    private class Task : ITimerTask
    {
        private readonly GameTimer _parent;

        public Task(GameTimer parent)
        {
            _parent = parent;
        }

        public Action<ITimerTask> method
        {
            get;
            set;
        }

        public object parameter
        {
            get;
            set;
        }

        public DateTime timeToExecute
        {
            get;
            set;
        }

        public bool active
        {
            get;
            set;
        }

        public double interval
        {
            get;
            set;
        }

        public ITimer timer
        {
            get { return _parent; }
        }

        public void start()
        {
            // Starting measures a full interval from now, replacing the time set at creation.
            timeToExecute = _parent.calculateNextTime(interval);
            active = true;
        }

        public void stop()
        {
            // Removes the task from the timer's list, so it no longer fires.
            _parent.remove(this);
        }

        public void suspend()
        {
            // The task stays registered and can be resumed with start.
            active = false;
        }
    }
}
