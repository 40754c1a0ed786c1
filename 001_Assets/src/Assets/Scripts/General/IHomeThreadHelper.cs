using System;
using System.Collections;

/// <summary>
/// Главный поток игры: сопрограммы и действия, пришедшие из других потоков
/// </summary>
public interface IHomeThreadHelper
{
	ICoroutineState executeCoroutine(IEnumerator coroutine, Action onDone = null);

	void execute(Action<object> action);

	void clean();
}
