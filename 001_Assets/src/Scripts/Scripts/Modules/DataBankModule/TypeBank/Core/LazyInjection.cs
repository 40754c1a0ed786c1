/// <summary>
/// Сервис, который берётся из контейнера при обращении
/// </summary>
public class LazyInjection<T>
	where T : class
{
	public T instance
	{
		get { return TheGame.ioc.getClass<T>(); }
	}

	/// <summary>
	/// Сервис или null, без ошибки в логе
	/// </summary>
	public T safeInstance
	{
		get { return TheGame.ioc == null ? null : TheGame.ioc.getClass<T>(true); }
	}
}
