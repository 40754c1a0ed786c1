/*
 * Binds the engine-level interfaces to their concrete classes in the IoC container, covering the
 * home thread, events, settings, user identity, graphics quality, the asset catalogue, storage,
 * logging, JSON, scheduling and timers, resources, store purchases, archiving, localization, game
 * settings, application behaviour and statistics. Each register<I, T>() call pairs an interface
 * with the class bound to it. InitTheGame.init later resolves ISettings, IHomeThreadHelper and
 * IStat from these bindings, and AppsFlyerPirates resolves ILog, ISettings and IEventDispatcher
 * from them.
 */
using Core;
using Data;
using Data.Settings;
using Game;
using Game.Stat;
using Game.Store;
using Platform;
using Platform.SocialStuff;
using Platform.Storage;
using Platform.Store;
using Server;
using Thirdparty;

namespace Initializers
{
	public class CoreServices : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IHomeThreadHelper, HomeThread>();
			ioc.register<IEventDispatcher, EventDispatcher>();
			// The SmartFactory bindings for event dispatchers and remote state bind a factory
			// interface for the type as well, so both IEventDispatcher and a factory for it can be
			// resolved.
			ioc.register<ISmartFactory<IEventDispatcher>, SmartFactory<IEventDispatcher, EventDispatcher>>();
			ioc.register<ISettings, Settings>();
			ioc.register<IUserIdentification, UserIdentification>();
			ioc.register<GameGraphics.IQualityManager, GameGraphics.QualityManager>();
			ioc.register<ISmartFactory<IRemoteState>, SmartFactory<IRemoteState, RemoteStatePirates>>();
			ioc.register<Platform.IAssetsCatalogue, Platform.AssetBundles.AssetsCatalogue>();
			ioc.register<IGlobalBuffer, GlobalBuffer>();
			ioc.register<IStorage, ResourceLoader>();
			ioc.register<IWritableStorage, WritableStorage>();
			ioc.register<IPlatformStuff, PlatformStuff>();
			ioc.register<IScreenshotController, ScreenshotController>();
			ioc.register<ICoordinatesConvertor, CoordinatesConvertor>();
			ioc.register<ISimpleDiskStorage, SimpleDiskStorage>();
			ioc.register<ISimpleResourcesStorage, SimpleResourcesStorage>();
			// This is the only registration here that receives an object built on the spot instead
			// of an interface and class pair.
			ioc.register<ILog>(new LogFactory());
			ioc.register<IJsonToDictionary, JsonToDictionary>();
			ioc.register<IScheduler, GameScheduler>();
			ioc.register<ITimer, GameTimer>();
			ioc.register<ITickTackManager, TickTackManager>();
			ioc.register<Platform.IResourceManager, Platform.ResourceManager>();
			ioc.register<IStoreBinding, StoreBinding>();
			ioc.register<IPurchaseProcessor, PurchaseProcessor>();
			ioc.register<IJsonParser, JsonParser>();
			ioc.register<IArchiver, IonicArchiver>();
			ioc.register<ILocalization, Localization>();
			ioc.register<IGameSettings, GameSettings>();
			ioc.register<IGameSettingsServer, GameSettingsServerGetter>();
			ioc.register<Platform.App.IApplicationBehaviour, Platform.App.ApplicationBehaviour>();
			ioc.register<IStat, Stat>();
			ioc.register<IStatDataAggregator, StatDataAggregator>();
			ioc.register<ISendStartEvent, SendStartEvent>();
			ioc.register<ISndStat, SndStat>();
			ioc.register<IExtendStat, ExtendStat>();
		}
	}
}
