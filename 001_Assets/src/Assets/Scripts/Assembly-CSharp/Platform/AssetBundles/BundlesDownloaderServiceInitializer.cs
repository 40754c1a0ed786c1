using Core;

namespace Platform.AssetBundles
{
    /// <summary>
    /// Инициализирует сервис, в котором производится закачка и загрузка графических данных
    /// и ассетбандлов
    /// </summary>
    public class BundlesDownloaderServiceInitializer : IServiceInitializer
    {
        /// <summary>
        /// Регистрируем сервисы
        /// </summary>
        /// <param name="ioc">IoC</param>
        public void registerServices(IIoC ioc)
        {
            // Only the downloader is registered here. The log, catalogue, resource manager and
            // home-thread helper its constructor takes must be registered elsewhere.
            ioc.register<IBundlesDownloader, BundlesDownloader>();
        }
    }
}
