namespace Server
{
	/// <summary>
	/// HTTP-запросы без блокировки: ответ приходит в AsyncHttpRequest.callback.
	/// </summary>
	public interface IAsyncHttpClient
	{
		ICoroutineInstruction sendAsync(AsyncHttpRequest request);
	}
}
