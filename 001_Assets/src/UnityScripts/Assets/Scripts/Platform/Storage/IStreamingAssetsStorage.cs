namespace Platform.Storage
{
	/// <summary>
	/// Файлы StreamingAssets сборки
	/// </summary>
	public interface IStreamingAssetsStorage : IStorage
	{
	}
}
