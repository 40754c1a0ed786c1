/*
 * Collects log lines from any thread into a locked queue, and a background thread appends them to
 * exceptions_log.txt under persistent data, waking on Monitor.Pulse. startLogging must run first:
 * it empties the file and starts the thread. stopLogging wakes the thread, lets it write what
 * remains and joins it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

// Пишет исключения игры в локальный файл в отдельном потоке
public class LocalOutputLogThread
{
    private const string LogFileName = "exceptions_log.txt";

    private readonly Queue<string> _items = new Queue<string>();
    private readonly object _lock = new object();
    private readonly object _fileLock = new object();
    private Thread _thread;
    private bool _active;
    private string _path;

    public bool startLogging()
    {
        try
        {
            _path = Path.Combine(Application.persistentDataPath, LogFileName);
            // The file is emptied on each start. If it cannot be written, no thread starts and
            // false is returned.
            File.WriteAllText(_path, string.Empty);
        }
        catch (Exception)
        {
            return false;
        }

        _active = true;
        _thread = new Thread(writeCycle);
        _thread.IsBackground = true;
        _thread.Start();
        return true;
    }

    public void stopLogging()
    {
        lock (_lock)
        {
            _active = false;
            Monitor.Pulse(_lock);
        }
        // Join returns only after the thread has written its final batch.
        _thread.Join();
    }

    // записать накопленное сейчас (перед уходом приложения в фон)
    public void flush()
    {
        List<string> items;
        // The queue is copied under _lock and written under _fileLock, so producers never wait on
        // disk writes and flush cannot interleave with the thread's writes.
        lock (_lock)
        {
            items = new List<string>(_items);
            _items.Clear();
        }

        if (items.Count > 0)
        {
            lock (_fileLock)
            {
                File.AppendAllLines(_path, items);
            }
        }
    }

    public void addLogItem(string condition, string stackTrace, LogType type)
    {
        lock (_lock)
        {
            // Each item is a UTC timestamp, the log type and the message, with the stack trace on
            // the next line.
            _items.Enqueue(string.Format("{0:u} {1}: {2}\n{3}", DateTime.UtcNow, type, condition, stackTrace));
            Monitor.Pulse(_lock);
        }
    }

    private void writeCycle()
    {
        while (true)
        {
            List<string> items;
            bool active;
            lock (_lock)
            {
                // The loop also covers spurious wakeups. It leaves only when items arrive or
                // logging stops.
                while (_active && _items.Count == 0)
                {
                    Monitor.Wait(_lock);
                }
                items = new List<string>(_items);
                _items.Clear();
                // active is read under the same lock as the batch, so the last items queued before
                // stop are written before the thread returns.
                active = _active;
            }

            if (items.Count > 0)
            {
                lock (_fileLock)
                {
                    File.AppendAllLines(_path, items);
                }
            }

            if (!active)
            {
                return;
            }
        }
    }
}
