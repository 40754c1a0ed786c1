public interface IWaitWithTimeout : ICoroutineInstruction
{
    bool timeout { get; }
}
