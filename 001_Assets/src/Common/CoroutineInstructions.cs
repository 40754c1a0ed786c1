using System;
using System.Threading;

/// <summary>
/// Инструкция, которая ожидает сигнала
/// </summary>
public class WaitForSignal : ICoroutineInstruction
{
    /// <summary>
    /// Once set, ready never resets, so an instance is single-use.
    /// </summary>
    public virtual void signal()
    {
        ready = true;
    }

    public bool ready { get; private set; }
}

/// <summary>
/// Инструкция, которая ожидает какое-либо событие.
/// </summary>
public class WaitForCondition : ICoroutineInstruction
{
    /// <summary>
    /// Событие, которое случается при срабатывании таймаута (если его задали)
    /// </summary>
    public Action onReadyTimeout;

    private readonly Func<bool> _condition;
    private readonly DateTime? _timeoutTime;

    /// <summary>
    /// Создаём инструкцию
    /// </summary>
    /// <param name="condition">Что должно случиться?</param>
    /// <param name="timeoutMs">Таймаут-интервал</param>
    public WaitForCondition(Func<bool> condition, int timeoutMs = 0)
    {
        _condition = condition;
        // Zero or a negative value means no timeout.
        if (timeoutMs > 0)
        {
            _timeoutTime = DateTime.Now.AddMilliseconds(timeoutMs);
        }
    }

    /// <summary>
    /// Готова ли инструкция?
    /// </summary>
    public bool ready
    {
        get
        {
            // The timeout is checked before the condition, so ready becomes true after the
            // deadline even if the condition never holds. The handler runs only once.
            if (timeout)
            {
                if (onReadyTimeout != null)
                {
                    onReadyTimeout();
                    onReadyTimeout = null;
                }

                return true;
            }

            return _condition();
        }
    }

    /// <summary>
    /// Таймаут?
    /// </summary>
    public bool timeout
    {
        get
        {
            // Uses local DateTime.Now, so a change of the system clock shifts the deadline.
            return _timeoutTime != null && DateTime.Now > _timeoutTime;
        }
    }
}

/// <summary>
/// Пропустить ожидание
/// </summary>
public class DontWait : ICoroutineInstruction
{
    /// <summary>
    /// Готова ли инструкция?
    /// </summary>
    public bool ready
    {
        get { return true; }
    }
}

/// <summary>
/// Инструкция, которая ожидает сигнала об ошибке.
/// </summary>
public class WaitForSignalWithError : WaitForSignal, IWaitWithTimeout
{
    public bool error;

    public WaitForSignalWithError() {}

    public WaitForSignalWithError(bool signalled)
    {
        if (signalled)
        {
            // Constructing with true gives an instruction that is already successful.
            signal(false);
        }
    }

    /// <summary>
    /// This instruction never times out.
    /// </summary>
    public bool timeout { get { return false; } }

    public bool success { get { return ready && !error; } }

    public virtual void signal(bool error)
    {
        this.error = error;
        signal();
    }
}

/// <summary>
/// Инструкция, ожидающая заданное количество времени
/// </summary>
public class WaitSeconds : ICoroutineInstruction
{
    private readonly DateTime _endTime;

    /// <summary>
    /// Создём инструкцию ожидания
    /// </summary>
    /// <param name="seconds">количество времени в секундах</param>
    public WaitSeconds(int seconds)
    {
        // Ready only strictly after the end time.
        _endTime = DateTime.Now.AddSeconds(seconds);
    }

    /// <summary>
    /// Инструкция готова?
    /// </summary>
    public bool ready
    {
        get { return DateTime.Now > _endTime; }
    }
}

/// <summary>
/// Сущность будущего, которую могут вернуть сопрограмме.
/// T - это тип, который будет ожидать сопрограмма.
/// </summary>
public class Future<T> : WaitForSignalWithError, ICoroutineResult<T>, ICancelable
where T : class
{
    /// <summary>
    /// Полученный результат
    /// </summary>
    public T result
    {
        get; private set;
    }

    /// <summary>
    /// Отмена
    /// </summary>
    public bool canceled
    {
        get; private set;
    }

    /// <summary>
    /// Получили результат
    /// </summary>
    /// <param name="value">то, что получилось</param>
    public void done(T value)
    {
        // The result is set before signalling, so a waiter that sees ready also sees the result.
        result = value;
        signal(false);
    }

    /// <summary>
    /// Задать скверно полученный результат
    /// </summary>
    public void doneWithError()
    {
        signal(true);
    }

    /// <summary>
    /// Отменить надо все это
    /// </summary>
    public void cancel()
    {
        canceled = true;
        // Cancel counts as success with a null result; check canceled to tell the two apart.
        signal(false);
    }
}

public class AsyncTask : ICoroutineInstruction
{
    /// <summary>
    /// Инструкция ожидания
    /// </summary>
    WaitForSignal _state;

    /// <summary>
    /// Делегат
    /// </summary>
    Action _method;

    /// <summary>
    /// Создать инструкцию
    /// </summary>
    /// <param name="method">метод</param>
    /// <param name="autorun">надо ли сразу запускать?</param>
    public AsyncTask(Action method, bool autorun = false)
    {
        _method = method;
        if (autorun) {
            run();
        }
    }

    /// <summary>
    /// Готова?
    /// </summary>
    public bool ready {
        get {
            // run() must have been called first, directly or through autorun, because _state is
            // created there.
            return _state.ready;
        }
    }

    /// <summary>
    /// Запустить на исполнение
    /// </summary>
    public ICoroutineInstruction run() {
        // Each run creates a new state. Calling it twice starts the method twice, and ready
        // follows the latest run.
        _state = new WaitForSignal();
        // The method runs on a thread-pool thread, not on the caller's thread.
        ThreadPool.QueueUserWorkItem(worker, _method);
        return _state;
    }

    private void worker(object parameter) {
        var duty = parameter as Action;
        // Exceptions are swallowed and the state is always signalled, so a failure looks the same
        // as a success.
        try
        {
            duty();
        }
        catch
        {
        }

        _state.signal();
    }
}
