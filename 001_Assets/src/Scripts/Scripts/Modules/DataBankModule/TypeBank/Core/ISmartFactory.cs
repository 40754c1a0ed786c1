/// <summary>
/// Фабрика, которая при каждом create() строит новый экземпляр
/// </summary>
public interface ISmartFactory<T> : Core.IClassFactory<T>
	where T : class
{
}
