namespace Server.Auxiliary
{
	/// <summary>
	/// Загрузка списка файлов ресурсов с сервера (BulkDownloadTaskDownloader).
	/// </summary>
	public interface IBulkDownloadTaskDownloader
	{
	}
}
