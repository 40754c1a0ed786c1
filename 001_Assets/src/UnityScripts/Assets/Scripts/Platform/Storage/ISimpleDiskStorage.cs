namespace Platform.Storage
{
	/// <summary>
	/// JSON-файлы, скачанные на диск (IWritableStorage)
	/// </summary>
	public interface ISimpleDiskStorage : ISimpleStorage
	{
	}
}
