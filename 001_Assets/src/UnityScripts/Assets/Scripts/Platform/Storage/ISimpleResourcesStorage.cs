namespace Platform.Storage
{
	/// <summary>
	/// JSON-файлы из ресурсов сборки (IStorage)
	/// </summary>
	public interface ISimpleResourcesStorage : ISimpleStorage
	{
	}
}
