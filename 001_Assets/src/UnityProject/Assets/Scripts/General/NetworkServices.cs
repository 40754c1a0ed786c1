/*
 * Registers networking services in the IoC container: the server, server time, notification
 * center, asynchronous HTTP client and resource downloader. Network clients, bulk downloads,
 * bulk-download task downloaders and JSON HTTP clients are bound as SmartFactory types, so callers
 * obtain a factory for each; network clients are backed by TcpClientZE.
 */
using Core;
using Server;
using Server.Auxiliary;

namespace Initializers
{
	public class NetworkServices : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<ISmartFactory<INetworkClient>, SmartFactory<INetworkClient, TcpClientZE>>();
			ioc.register<IServer, MultiServer>();
			ioc.register<Platform.Notifications.INotificationCenter, Platform.Notifications.NotificationCenter>();
			ioc.register<IServerTime, PiratesServerTime>();
			ioc.register<IAsyncHttpClient, AsyncHttpClient>();
			ioc.register<IResourceDownloader, ResourceDownloader>();
			ioc.register<ISmartFactory<IBulkDownload>, SmartFactory<IBulkDownload, BulkDownload>>();
			ioc.register<ISmartFactory<IBulkDownloadTaskDownloader>, SmartFactory<IBulkDownloadTaskDownloader, BulkDownloadTaskDownloader>>();
			ioc.register<ISmartFactory<IJsonHttpClient>, SmartFactory<IJsonHttpClient, JsonHttpClient>>();
		}
	}
}
