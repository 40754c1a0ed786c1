/// <summary>
/// Coroutine instruction that adds two read-only flags, timeout and success.
/// </summary>
public interface IWaitWithTimeout : ICoroutineInstruction
{
    bool timeout { get; }
    bool success { get; }
}
