using Core;

/// <summary>
/// Строит новый Class с зависимостями из контейнера
/// </summary>
public class SmartFactory<Interface, Class> : ISmartFactory<Interface>
	where Interface : class
	where Class : class, Interface
{
	private readonly IIoC _ioc;

	public SmartFactory(IIoC ioc)
	{
		_ioc = ioc;
	}

	public object create()
	{
		return IoCUtility.instantiateWithDependencies<Class>(_ioc);
	}
}
