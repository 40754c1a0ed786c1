/*
 * Registers IScreenManager with the IoC container through a factory. The factory holds
 * LazyInjection wrappers for the scene loader, platform, dispatcher, settings and log. create
 * resolves those wrappers and builds a SceneManagerSegueFactory and a ScreenManager that share the
 * same service instances. The services are therefore read only when the container calls create,
 * not at registration.
 */
using Core;

namespace GameGUI.ScreenManagement
{
    public class ScreenManagerServiceInitializer : IServiceInitializer
    {
        public void registerServices(IIoC ioc)
        {
            var screenManagerFactory = 
                new ScreenManagerFactory(new LazyInjection<Platform.ISceneLoader>(),
                                            new LazyInjection<Platform.IPlatformStuff>(),
                                            new LazyInjection<IEventDispatcher>(),
                                            new LazyInjection<ISettings>(),
                                            new LazyInjection<ILog>()
                                        );
            ioc.register<IScreenManager>(screenManagerFactory);
        }
    }
    
    public class ScreenManagerFactory : ISmartFactory<IScreenManager>
    {
        private readonly LazyInjection<Platform.ISceneLoader> _sceneLoader;
        private readonly LazyInjection<Platform.IPlatformStuff> _platformStuff;
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher;
        private readonly LazyInjection<ISettings> _settings;
        private readonly LazyInjection<ILog> _log;

        public ScreenManagerFactory(LazyInjection<Platform.ISceneLoader> sceneLoader, LazyInjection<Platform.IPlatformStuff> platformStuff, 
                                    LazyInjection<IEventDispatcher> eventDispatcher, LazyInjection<ISettings> settings, LazyInjection<ILog> log)
        {
            _sceneLoader = sceneLoader;
            _platformStuff = platformStuff;
            _eventDispatcher = eventDispatcher;
            _settings = settings;
            _log = log;
        }

        /// <summary>
        /// Each call builds a new segue factory and a new screen manager with its own stack and
        /// scene map.
        /// </summary>
        public object create()
        {
            var segueFactory = new SceneManagerSegueFactory(_sceneLoader.instance, _log.instance, _platformStuff.instance, _eventDispatcher.instance);
            return new ScreenManager(segueFactory, _sceneLoader.instance, _settings.instance, _log.instance, _eventDispatcher.instance);
        }
    }
}
