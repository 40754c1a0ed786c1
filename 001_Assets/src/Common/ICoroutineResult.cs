/// <summary>
/// Инструкция ожидания с результатом
/// </summary>
public interface ICoroutineResult<out T> : ICoroutineInstruction
{
	T result { get; }
}
