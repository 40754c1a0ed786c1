namespace Core
{
	/// <summary>
	/// Фабрика, через которую IoC создаёт зарегистрированный сервис
	/// </summary>
	public interface IClassFactory<T>
		where T : class
	{
		object create();
	}
}
