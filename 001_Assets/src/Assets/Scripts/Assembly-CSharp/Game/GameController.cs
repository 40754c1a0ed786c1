using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Core;

using Platform;
using Platform.App;
using Platform.Storage;

using Common;
using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Data.Settings;

using GameGUI;
using GameGUI.ScreenManagement;
using GameGUI.Widgets;
using GameGUI.Notification;
using GameGUI.Screens;

using Game;
using Game.Stat;
using Game.Store;
using Game.Quest;
using Game.Offers;
using Game.Notifications;

using Server;
using Server.Auxiliary;
using Server.Rpc;

using Facebook.Unity;

using UnityEngine;
using Object = UnityEngine.Object;
using Configuration = Data.Settings.PiratesServerSettings.Configuration;
using GameGUI.Other;
using GameGUI.Windows.VIPStatus;
using Firebase.Analytics;
using Platform.SocialStuff;
using Platform.AssetBundles;

using Platform.Store;

namespace Game
{
public class GameController : IGameController
{
    public const string EventFinishedLoading = "GameController.FinishedLoading";

    private const string BackgroundDownloadDialogFlag = "localsave/flag_backgroundDownloadDialog";
    private const string ResourcesSourceFilePath = "localsave/resourcesSource.txt";
    private const string VersionsFilePath = "files.txt";

    private const string LogTag = "GameController";
    
    private const string DataPathOnServer = "/s/dict";
    private const string DictArchivePathOnServer = "/s/dict.zip";
    private const string ABTestPathTemplate = "/s/ab/out/{0}/dict";
    
    private const int TimeoutTime = 120; // in seconds

    private const int SocialAuthenticationTimeout = 5;
    private const int SocialAuthenticationTimeoutiOS = 5000;

    // for GDPR
    private const string GDPRProductItem = "ru.peltelix.pirates.gold_pack_1.5";

    private const string AppleSearchSended = "apple_serch_sended";
    private const string IntroQuestName = "quest_tutorial_intro_battle";

    private readonly IEventDispatcher _dispatcher;
    private readonly IGameModel _gameModel;
    private readonly ILog _log;
    private readonly IWritableStorage _storage;
    private readonly IServer _server;
    private readonly IPlayerState _playerState;
    private readonly ISettings _settings;
    private readonly IGameSettings _gameSettings;
    private readonly IScreenManager _screenManager;
    private readonly ILocalization _localization;
    private readonly IResourceManager _resourceManager;
    private readonly IResourceDownloader _resourceDownloader;
    private readonly IGUIManager _guiManager;
    private readonly IGameEffects _gameEffects;
    private readonly IHomeThreadHelper _homeThread;
    private readonly IUserIdentification _userIdentification;
    private readonly IClientWithUI _clientWithUI;
    private readonly IAssetsCatalogue _assetsCatalogue;
    private readonly IWritableStorage _writableStorage;
    private readonly IApplicationBehaviour _applicationBehavior;
    private readonly IGUILoader _guiLoader;
    private readonly IQuestController _questController;
    
    private readonly ISmartFactory<IJsonHttpClient> _jsonHttpClientFactory;

    private readonly ISmartFactory<IBulkDownload> _downloaderFactory;
    private readonly ISmartFactory<IBulkDownloadTaskDownloader> _taskDownloaderFactory;
    private readonly ISmartFactory<IRemoteState> _remoteStateFactory;
    
    private readonly IBundlesDownloader _bundlesDownloader;
    private readonly IJsonToDictionary _serializer;
    private readonly ISimpleLibrary<GOMissionTemplate> _missionLibrary;
    private readonly IIoC _ioc;
    private readonly IStat _stat;
    private readonly IGameEffects _effects;
    private readonly IGameNotifications _gameNotifications;
    private readonly IAuthenticationProvider _socialAuthentication;

    private IRemoteState _remoteState;

    private readonly LazyInjection<IPurchaseProcessor> _purchaseProcessor = new LazyInjection<IPurchaseProcessor>();
    private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();
    private readonly LazyInjection<ISmartFactory<IRpcPandaServerContext>> _rpcPandaServerContextFactory = new LazyInjection<ISmartFactory<IRpcPandaServerContext>>();

    public string userId { get; private set; }
    public string version { get; private set; }
    public int sessionNumber { get; private set; }
    public string userCountry { get; private set; }
    public string currentBundlesPart { get; private set; }
    public int paidType { get; private set; }

    public long regDate { get; private set; }
    public long nowDate { get; private set; }

    public bool subscriptionAvailable { get; private set; }
    public bool usePandaHelp { get; private set; }

    public bool? pushNotificationAvailability
    {
        get
        {
            if (!_gameSettings.settings.pushInitialize)
            {
                return null;
            }
            else
            {
                return _gameSettings.settings.pushNotifications;
            }
        }
        set
        {
            _gameSettings.settings.pushInitialize = true;
            _gameSettings.settings.pushNotifications = value.Value;

            if (value.Value)
            {
                _gameNotifications.register();
            }
            else
            {
                _gameNotifications.unregister();
                _gameNotifications.cancelAllLocalNotifications();
            }
        }
    }

    private DateTime _timeOnSuspend = DateTime.Now;
    private ISimpleProgressBar _loadingProgressBar;

    private bool _fatalErrorShown = false;
    private bool _preparingResources;
    private bool _isResourceDownloaded = false;
    private bool _isReawakening = false; // ожидаем выход из suspend
    private bool _isReconnecting = false;

    private bool _isGameStarted;
    private bool _isProductsReceived;

    private bool _isSocialAuthentificated;
    private bool _isSocialReauth = false;

    private List<BulkDownloaderTask> _filteredFiles;
    private LocalOutputLogThread exceptionLogger;
    private List<BulkDownloaderTask> _currentDownloadedBundles = new List<BulkDownloaderTask>();
    private Dictionary<BulkDownloaderTask, float> _currentLoadedBundles = new Dictionary<BulkDownloaderTask, float>();

    private OffersWaiter _offersWaiter;
    private string _currentServerConfiguration;

    public GameController(
        IEventDispatcher dispatcher,
        ILog log,
        IGameModel gameModel,
        IServer server,
        IPlayerState playerState,
        ISettings settings,
        IGameSettings gameSettings,
        IWritableStorage storage,        
        IScreenManager screenManager,
        ILocalization localization,
        IResourceManager resourceManager,
        IResourceDownloader resourceDownloader,
        ISmartFactory<IBulkDownload> downloaderFactory,
        IAuthenticationProvider socialAuthentication,
        ISmartFactory<IBulkDownloadTaskDownloader> taskDownloaderFactory,
        ISmartFactory<IRemoteState> remoteStateFactory,
        IGUIManager guiManager,
        IGameEffects gameEffects,
        IHomeThreadHelper homeThread,
        IUserIdentification userIdentification,
        IClientWithUI clientWithUI,
        IAssetsCatalogue assetsCatalogue,
        IQuestController questController,
        ISmartFactory<IJsonHttpClient> jsonHttpClientFactory,
        IWritableStorage writableStorage,
        IApplicationBehaviour applicationBehavior,
        IGUILoader guiLoader,
        IBundlesDownloader bundlesDownloader,
        ISimpleLibrary<GOMissionTemplate> missionLibrary,
        IJsonToDictionary serializer,
        IIoC ioc,
        IStat stat,
        IGameEffects effects,
        IGameNotifications gameNotifications)
    {
        _dispatcher = dispatcher;
        _log = log;
		_storage = storage;
        _gameModel = gameModel;
        _server = server;
        _playerState = playerState;
        _settings = settings;
        _gameSettings = gameSettings;
        _screenManager = screenManager;
        _localization = localization;
        _resourceManager = resourceManager;
        _resourceDownloader = resourceDownloader;
        _taskDownloaderFactory = taskDownloaderFactory;
        _downloaderFactory = downloaderFactory;

        _guiManager = guiManager;

        _gameEffects = gameEffects;
        _homeThread = homeThread;
        _clientWithUI = clientWithUI;
        _writableStorage = writableStorage;
        _applicationBehavior = applicationBehavior;
        _guiLoader = guiLoader;
        _bundlesDownloader = bundlesDownloader;
        _missionLibrary = missionLibrary;
        _ioc = ioc;
        _stat = stat;
        _effects = effects;
        _gameNotifications = gameNotifications;
        _socialAuthentication = socialAuthentication;

        _userIdentification = userIdentification;
        _remoteStateFactory = remoteStateFactory;
        _assetsCatalogue = assetsCatalogue;
        _jsonHttpClientFactory = jsonHttpClientFactory;
        _questController = questController;
        _serializer = serializer;

        init();
    }

    public string serverConfigurationName
    {
        get
        {
            if (string.IsNullOrEmpty(_currentServerConfiguration))
            {
                return _settings.serverConfigurationName;
            }
            return _currentServerConfiguration;
        }
    }
    
    public bool isProdServer()
    {
        return this.serverConfigurationName == "production";
    }

    public bool isDevServer()
    {
        string currentConfiguration = this.serverConfigurationName.ToLower();
        return currentConfiguration.Contains("dev") || currentConfiguration == "qa";
    }

    public bool isAutoServer()
    {
        return this.serverConfigurationName == "auto-server";
    }

    private void onApplicationQuitHandler()
    {
        _log.Log(LogTag, "Application quit.");
        shutdown();
        _log.shutdown();
        _server.shutdown();

        var helpshift = Helpshift.HelpshiftSdk.getInstance();
        if (helpshift != null)
            helpshift.onApplicationQuit();
    }

    private void onApplicationSuspendHandler()
    {
        _log.Log(LogTag, "onApplicationSuspendHandler");
        _timeOnSuspend = DateTime.Now;
        _log.LogFormat(LogTag, "Suspend time: {0}", _timeOnSuspend.ToLongTimeString());
        _isReawakening = true;

        if (exceptionLogger != null)
        {
            exceptionLogger.flush();
        }
    }

    private void onApplicationResumeHandler()
    {
        _log.Log(LogTag, "onApplicationResumeHandler");
        this.restoreConnectionAfterResume();
    }

    public void restoreConnectionAfterResume()
    {
        double suspendTime = (DateTime.Now - _timeOnSuspend).TotalSeconds;
        if (suspendTime > TimeoutTime)
        {
            _log.LogFormat(LogTag, "Suspend time: {0}s", suspendTime.ToString());
            restartTheGame(true, "after_resume", (int)suspendTime);
        }
        else
        {
            // ищем и проверяем игровой сервер
            if (_server.isMainServerActive() == false && !_preparingResources)
            {
                restartTheGame(true, "after_resume_server_not_active", 0);
            }
            else
            {
                _dispatcher.addEventListener("XConnection.ConnectionRestored", onConnectionRestored);

                if (_server.isMainServerActive())
                {
                    _clientWithUI.sendWithUIBlock(new SMPing(), (x, xx) => onConnectionRestored(ServerType.Game), (x) => onConnectionClosed(null));
                }

                _dispatcher.executeEvent("suspend_app", suspendTime);
            }
        }
    }

    private SplashScreen showSplashScreen()
    {
        SplashScreen loadingScreenObject = SceneUtils.objectOfType<SplashScreen>();

        if (loadingScreenObject == null)
        {
            loadingScreenObject = loadSplashScreen();
        }

        return loadingScreenObject;
    }

    private SplashScreen loadSplashScreen()
    {
        SplashScreen screen = _guiLoader.load(typeof(SplashScreen).Name, "GUI",
                                                     GUICanvasGlobalContainer.globalCanvas.transform).GetComponent<SplashScreen>();

        return screen;
    }

    private void onConnectionRestored(object serverType)
    {
        if ((ServerType) serverType != ServerType.Game)
            return;

        _log.Log(LogTag, "onConnectionRestored");
        _isReawakening = false;

        _gameEffects.unblockInput();
        _dispatcher.removeEventListener("XConnection.ConnectionRestored", onConnectionRestored);

        SplashScreen loadingScreenObject = SceneUtils.objectOfType<SplashScreen>();

        if (loadingScreenObject != null && !_isResourceDownloaded)
            Object.Destroy(loadingScreenObject.gameObject);
    }

    private void onBadConnectionHandler(bool goodConnection, string sender)
    {
        SplashScreen loadingScreenObject = SceneUtils.objectOfType<SplashScreen>();
	    if (loadingScreenObject != null)
		    return;

		if (_clientWithUI.pendingOperation)
			return;
        _gameEffects.badConnection(!goodConnection, sender);
    }

    private void init()
    {
        _dispatcher.addEventListener("XConnection.AuthenticationFailed", onAuthenticationFailed);
        _dispatcher.addEventListener("XConnection.Error", onServerError);
        _dispatcher.addEventListener("PiratesServer.ConnectionError", onConnectionClosed);
        _dispatcher.addEventListener("PiratesServer.ConnectionClosed", onConnectionClosed);
        _dispatcher.addEventListener("mission_loaded", showDirectMessages);
        _dispatcher.addEventListener("game_start_received", onGameStarted);
        _dispatcher.addEventListener("game_start_error", onGameStartedError);

        _applicationBehavior.onQuit += onApplicationQuitHandler;
        _applicationBehavior.onSuspend += onApplicationSuspendHandler;
        _applicationBehavior.onResume += onApplicationResumeHandler;

        _questController.init(new QuestActionsFactory());

        if (_settings.localSettings.remoteStateEnabled)
        {
            _remoteState = (IRemoteState) _remoteStateFactory.create();
            _remoteState.connect(_settings.localSettings.remoteStateHost);
        }

        _server.connectionStateCallback -= onBadConnectionHandler;
        _server.connectionStateCallback += onBadConnectionHandler;

        // apply audio settings
        AudioHelper.changeMusicVolume(_gameSettings.settings.music_enabled ? 1 : 0);
        AudioHelper.changeSFXVolume(_gameSettings.settings.sound_fx_enabled ? 1 : 0);


        initExceptionLogger();
    }


    public void shutdown()
    {
        _log.Log(LogTag, "Shutdown.");

        _dispatcher.removeEventListener("XConnection.AuthenticationFailed", onAuthenticationFailed);
        _dispatcher.removeEventListener("XConnection.Error", onServerError);
        _dispatcher.removeEventListener("PiratesServer.ConnectionError", onConnectionClosed);
        _dispatcher.removeEventListener("PiratesServer.ConnectionClosed", onConnectionClosed);
        _dispatcher.removeEventListener("game_start_received", onGameStarted);
        _dispatcher.removeEventListener("game_start_error", onGameStartedError);

        _applicationBehavior.onQuit -= onApplicationQuitHandler;
        _applicationBehavior.onSuspend -= onApplicationSuspendHandler;
        _applicationBehavior.onResume -= onApplicationResumeHandler;

        _questController.shutdown();
        _gameModel.Dispose();
        _resourceDownloader.Dispose();

        if (_remoteState != null)
        {
            _remoteState.shutdown();
        }
        shutdownExceptionLogger();

    }

    public void reset()
    {
        _isReawakening = false;
        _fatalErrorShown = false;
        _isProductsReceived = false;
        _isGameStarted = false;

        _playerState.setInit(false);

        TheGame.ioc.getClass<IUsersLibrary>().clear();
        TheGame.ioc.getClass<IClansLibrary>().clear();
        TheGame.ioc.getClass<INodeModelsCacheManager>().clearCache();

        _ioc.remove<IRecompenseAccruer>();
        GUINotificationProcessorInitialization.Dispose();
        _ioc.remove<IGUINotificationAggregator>();
        _ioc.remove<IVIPStatusModel>();
        _ioc.remove<IRebootHintModel>();

        // refresh widgets
        var widgetManager = TheGame.ioc.getClass<ICooldownsUpdateModel>();
        widgetManager.restart();

        _gameModel.restart();
        _questController.shutdown();
        _questController.init(new QuestActionsFactory());

        if (_offersWaiter != null)
        {
            _offersWaiter.Dispose();
            _offersWaiter = null;
        }

        TimeFormatter.reset();
    }

    public void restartTheGame(bool isHardReconnect, string reasone, int suspendTime = 0)
    {
        // avoid double restart
        if (_isReconnecting)
            return;
        _isReconnecting = true;

        _log.LogErrorFormat(LogTag, "Restarting by reasone: {0}", reasone);

        sendReconnect(isHardReconnect, reasone, suspendTime);

        StatsPanel statsPanel = SceneObjects.StatsPanel.instance;
        if (statsPanel != null)
            statsPanel.gameObject.SetActive(false);

        _server.close();
        _screenManager.setScreen("bootstrap");
    }

    public void connect()
    {
        _isReconnecting = false;
        _homeThread.executeCoroutine(prepareResourcesCoroutine());
    }

    public void quit()
    {
        Application.Quit();
    }


    public bool isGameOnPause()
    {
        return _guiManager.isGameOnPause();
    }

    private static readonly string[] ImportantPaths = new string[] {"localization", "localsave", "log", VersionsFilePath};

    private bool importantFile(string localPath)
    {
        for(int i = 0; i < ImportantPaths.Length; i++)
        {
            if (localPath.StartsWith(ImportantPaths[i]))
            {
                return true;
            }
        }
        return false;
    }

    private bool goodFile(string filePath, string checksum)
    {
        byte[] dictFile = _storage.readFile(filePath);
        return dictFile != null && checksum == Utils.MD5(dictFile);
    }

    private static string getServerType(string lobbyUrl)
    {
        Uri serverUrl = new Uri(lobbyUrl);
        string serverHost = serverUrl.Host;
        int dotNum = Utils.lastIndexOf(serverHost, '.', 2);
        if (dotNum == -1)
        {
            return String.Empty;
        }

        return serverHost.Substring(0, dotNum);
    }

    private IEnumerator prepareResourcesCoroutine()
    {
        _log.Log(LogTag, "Preparing resources...");

        _preparingResources = true;
        _gameEffects.blockInput(true);

        SplashScreen loadingScreen = showSplashScreen();

        string clientVersion = _settings.localSettings.clientVersion;

        DebugUtility.LogFormat(LogTag, "Client version: {0}", clientVersion);

        Dictionary<string, object> response;
        Configuration serverSettings;

        IJsonHttpClient jsonHttpClient = _jsonHttpClientFactory.create() as IJsonHttpClient;

        loadingScreen.progressBar.firstValue = loadingScreen.progressBar.secondValue = 0.0f;
        loadingScreen.progressBarLabel.text = _localization.localizedOrKey("loading/checking_updates");

        Game.Stat.InitStatHelper.initializeTime();

        Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_application, "status/pd", "send", "cur_ver/pd", clientVersion, "dict_ver/pd", clientVersion);

        var splashPartModel = TheGame.ioc.getClass<ISplashScreenPartModel>();
        splashPartModel.getBundlesPart();

        var screenshotController = TheGame.ioc.getClass<IScreenshotController>();
        Assert.that(screenshotController != null);
        screenshotController.me.showViewController();

        IPlatformStuff platform = TheGame.ioc.getClass<IPlatformStuff>();

        if (!platform.isReady())
        {
            loadingScreen.helpButtonCanvas.sortingOrder = 90;

            _log.Log(LogTag, "Platform is not ready! Waiting...");

            IWaitWithTimeout platformWaiter = new WaitForSignalWithError(platform.readyBinding());

            _log.Log(LogTag, "... (done) Platform is ready!");

            yield return platformWaiter;

            if (!platformWaiter.success)
            {
                // error
                _log.Log(LogTag, "Platform wait error");
                restartTheGame(true, "platform_init");

                yield break;
            }

            loadingScreen.helpButtonCanvas.sortingOrder = 95;
        }
        else
        {
            ICoordinatesConvertor converter = TheGame.ioc.getClass<ICoordinatesConvertor>();

            converter.initWithUICanvas(GUICanvasGlobalContainer.globalCanvas);
        }

        TheGame.ioc.getClass<ILocalization>().initLanguageModelUpdate();

        yield return null;
        yield return null;

        LocalizationSource locSource = platform.getLocalizationSource();
        _localization.setLocalizationSource(locSource);

        Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_platform, "device/pd", SystemInfo.deviceModel, "memory/pd", SystemInfo.systemMemorySize.ToString(), "conn_qual/pd", _server.systemNetworkType.ToString(), "lang/pd", locSource.ToString(), "os/pd", SystemInfo.operatingSystem, "status/pd", "ok");

        DebugUtility.Log(LogTag, "Checking account ID...");


        Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_server_app_id_check, "status/pd", "send");
        response = null;

        {
            string backend = string.Empty;
            string static_host = string.Empty;

            {
                Dictionary<string, string> routerData = new Dictionary<string, string>();

                routerData.Add("device_id", _userIdentification.getUserId());
                routerData.Add("v", clientVersion);

                if (_socialAuthentication.serverAuthenticationData != null)
                {
                    routerData.Add("social_id", _socialAuthentication.user.id);
                }

                yield return jsonHttpClient.get(FileUtility.appendToPath(_settings.serverConfigurations.routerUrl, _settings.serverConfigurations.routePath), routerData);

                response = jsonHttpClient.result;

                if (response != null && response.Count > 0)
                {
                    backend = ObjectUtils.firstByPath<string>(response, "backend");
                    static_host = ObjectUtils.firstByPath<string>(response, "static_host");
                }
                else
                {
                    Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_server_app_id_check, "status/pd", "fail", "error/s", "001");
                    yield break;
                }
            }

            yield return jsonHttpClient.get(string.Format("{0}://{1}/meta", new Uri(_settings.serverConfigurations.routerUrl).Scheme, backend), new Dictionary<string, string> { { "version", clientVersion } });

            response = jsonHttpClient.result;

            if (response != null && response.Count > 0)
            {
                object error = ObjectUtils.firstByPath<object>(response, "code");
                string errorMessage = ObjectUtils.firstByPath<string>(response, "message");
                if (error != null || errorMessage != null)
                {
                    Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_server_app_id_check, "status/pd", "fail", "error/s", error == null ? "100" : (string)error);
#if BUILD_SERVER_DEV
                    _log.LogError(LogTag, string.Format("{0}", errorMessage));
#endif
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        loadingScreen.isErrorNewMessage = true;
                        loadingScreen.progressBarLabel.text = errorMessage;
                    }

                    yield break;
                }
            }
            else
            {
                Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_server_app_id_check, "status/pd", "fail", "error/s", "100");
                yield break;
            }
            
            Dictionary<string, object> serverData = ObjectUtils.firstByPath<Dictionary<string, object>>(response, "meta.urls");

            serverSettings = MergeObjectUtility.asObject<Configuration>(serverData);

            if (serverSettings == null || !ObjectUtils.hasRequiredFields(serverSettings, new List<string> {"lobbyServer", "resourceRevisions", "resourceChecksums"}))
            {
                Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_server_app_id_check, "status/pd", "fail", "error/s", "010");
                yield break;
            }

            _settings.serverConfiguration = serverSettings;
        }

        {
            IRpcPandaServerContext rpcServer = _rpcPandaServerContextFactory.instance.create() as IRpcPandaServerContext;

            WaitForSignal waitForSocialApplication;
            SocialApplication socialApplication = null;
            {
                waitForSocialApplication = new WaitForSignal();

                string environment = "IOS";

#if UNITY_ANDROID
                environment = "Android";
#endif

                string socialId = string.Empty;
                string gameCenterToken = string.Empty;
                string playServicesToken = string.Empty;

                if (_socialAuthentication.serverAuthenticationData != null)
                {
                    socialId = _socialAuthentication.user.id;
#if UNITY_ANDROID
                    playServicesToken = _socialAuthentication.authenticationToken();
#endif
                }

                yield return rpcServer.socialAuthentication(new PandaRegistrationContext
                {
                    url = serverSettings.lobbyServer,

                    id = _userIdentification.getUserId(),
                    environment = environment,
                    socialId = socialId,
                    gameCenterAuthToken = gameCenterToken,
                    playServicesAuthToken = playServicesToken
                }, result: result =>
                {
                    socialApplication = result;

                    userId = result == null ? null : result.userId.ToString();
                    version = result == null ? null : result.version;
                    sessionNumber = result == null ? 0 : result.sessionNumber;
                    regDate = result == null ? 0L : (result.regdate is string) ? long.Parse(result.regdate as string) : (result.regdate is int ? (long)(int) result.regdate : (result.regdate is long ? (long)result.regdate : 0L));
					nowDate = result == null ? 0L : (result.nowdate is string) ? long.Parse(result.nowdate as string) : (result.nowdate is int ? (long)(int) result.nowdate : (result.nowdate is long ? (long)result.nowdate : 0L));
					
                    paidType = result == null ? 0 : result.paidType;
                    userCountry = result == null ? "WW" : result.userCountry;

                    subscriptionAvailable = result == null ? false : result.subscriptionAvailable;
                    usePandaHelp = result == null ? false : result.usePandaHelp;
                    
                    _localization.setLocale(socialApplication.user_locale, notifyGameModel: false, isGameIdInteractionRequired: true);

                    InitStatHelper.addAdditionalFields(userId, result.sessionNumber + 1, result.regdate, result.partner, result.login_partner, _settings.localSettings.clientVersion);
                    InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_application, "status/pd", "rcpt");

                    if (result.survival_user)
                    {
                        _dispatcher.executeEvent("custom_thirdparty_events", "expected_loyal");
                    }

                    waitForSocialApplication.signal();
                }, error: error =>
                {
                    InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_application, "status/pd", "fail", "error/s", error);

                    if (error == "101")
                    {
                        showSingleFatalErrorDialog(new string[] { "error/maintenance" });
                    }
                    else
                    {
                        onAuthenticationFailed(null);
                    }

                    _log.LogErrorFormat(LogTag, "Social authentication error: {0}", error);

                    waitForSocialApplication.signal();
                });
            }

            yield return waitForSocialApplication;

            socialApplication = rpcServer.socialApplicationReply;

            if (!(socialApplication is SocialApplication))
            {
                yield break;
            }
        }

        IEnumerable<string> resourceFolders =  serverSettings.resourceRevisions.Keys;

        if (_resourceManager.bundleResources != null)
        {
            TaskUtils.completeWithDataFromBundle(serverSettings.resourceChecksums, _resourceManager.bundleResources, resourceFolders);
        }

        Dictionary<string, string> localResourceRevisions = _resourceManager.localResourceRevisions;

        var tasks = TaskUtils.buildFromDataAndMeta(serverSettings.resourceRevisions, serverSettings.resourceChecksums, localResourceRevisions, resourceFolders, _ => !_storage.fileExists(_.fileName) || !goodFile(_.fileName, _.fileChecksum));
        var bulkDownloader = createDownloader();
        bulkDownloader.retryCount = _settings.localSettings.resourcesRetryCount;

        DebugUtility.LogFormat(LogTag, "Fill downloader with {0} tasks.", tasks.Count);

        tasks.Add(BulkDownloaderTaskFilter.first(tasks, _ => _.fileName.Contains(DataPathOnServer)));

        _filteredFiles = bulkDownloader.fill(tasks);

        removeObsoleteFiles(FileUtility.appendToPath(_settings.serverConfigurations.routePath, "dict"), FileUtility.pathRelativeTo(ABTestPathTemplate, DataPathOnServer));

        cleanBundles();

        yield return bulkDownloader.launch();

        bulkDownloader.onProgress -= onBulkDownloadProgress;
        _bundlesDownloader.onProgress -= bundlesLoadProgress;

        yield return null;
        yield return null;

        if (bulkDownloader.isError)
        {
            DebugUtility.LogError(LogTag, "Data download error");

            if (!_bundlesDownloader.isLoaded)
            {
                _bundlesDownloader.loadBundlesPart("base");
            }

            onBulkDownloadFailed(_resourceDownloader.lastError);
            yield break;
        }

        string dictArchivePath = FileUtility.appendToPath(_writableStorage.writablePath, DictArchivePathOnServer);
        if (_writableStorage.fileExists(dictArchivePath))
        {
            DebugUtility.LogFormat(LogTag, "Deleting temporary file: {0}...", dictArchivePath);
            _writableStorage.removeFile(dictArchivePath);
        }

        DebugUtility.Log(LogTag, "Reloading data...");
        reloadData();

        if (_assetsCatalogue.getCurrentCatalogue() != null)
        {
            _assetsCatalogue.getCurrentCatalogue().clearImageLoaderCache();
        }

        DebugUtility.Log(LogTag, "... (done) Reloading data.");

        // A/B tests work
        string abTestVersion = _gameSettings.settings.abVersion;

        string abTestPath = string.Empty;
        if (!string.IsNullOrEmpty(abTestVersion))
        {
            abTestPath = string.Format(ABTestPathTemplate, abTestVersion);
        }

        // Delete unsused ab files
        foreach (BulkDownloaderTask task in BulkDownloaderTaskFilter.filterStartWith(_filteredFiles, abTestPath))
        {
            string filePath = TaskUtils.transformToLocalPath(task.fileName, new Dictionary<string, string> { { abTestPath, string.Empty } });
            _writableStorage.removeFile(filePath);
        }

        _preparingResources = false;

        _dispatcher.executeEvent("custom_orb_event", "client_init_ok");

        _log.Log(LogTag, "Connecting complete! I'm ready to go!");

        _homeThread.executeCoroutine(downloadBundlesCoroutine(splashPartModel.getBundlesPart(), onDone: () =>
        {
            _gameEffects.blockInput(false);

            IUsersLibrary users = _ioc.getClass<IUsersLibrary>();
            bool cacheLoaded = users.prepare();

            if (!cacheLoaded)
            {
                Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.stp_user_cache_islost);
            }

            _dispatcher.executeEvent("mission_loaded");

            _server.socialAuthentication(application => _server.connect(), error => onAuthenticationFailed(error));

            Flogs.Instance.appLaunched();

            _ioc.getClass<ISendStartEvent>().send();
            _ioc.getClass<ISndStat>().send();

            if (platform.isReady())
            {
                _ioc.getClass<IExtendStat>().setReady();
            }
        }, onError: null, showFader: true, removeSplashScreenAfterDownload: false));
    }

    public System.Collections.IEnumerator checkAccountIdAndShowMessage()
    {
        string backend = string.Empty;
        string static_host = string.Empty;

        string clientVersion = _settings.localSettings.clientVersion;

        IJsonHttpClient jsonHttpClient = _jsonHttpClientFactory.create() as IJsonHttpClient;
        IRpcPandaServerContext rpcServer = _rpcPandaServerContextFactory.instance.create() as IRpcPandaServerContext;

        Dictionary<string, string> routerData = new Dictionary<string, string>();

        routerData.Add("device_id", _userIdentification.getUserId());
        routerData.Add("v", clientVersion);

        if (_socialAuthentication.serverAuthenticationData != null)
        {
            routerData.Add("social_id", _socialAuthentication.user.id);
        }

        yield return jsonHttpClient.get(FileUtility.appendToPath(_settings.serverConfigurations.routerUrl, _settings.serverConfigurations.routePath), routerData);

        Dictionary<string, object> result = jsonHttpClient.result;

        if (result != null && result.Count > 0)
        {
            backend = ObjectUtils.firstByPath<string>(result, "backend");
            static_host = ObjectUtils.firstByPath<string>(result, "static_host");
        }
        else
        {
            yield break;
        }

        yield return jsonHttpClient.get(string.Format("{0}://{1}/meta", new Uri(_settings.serverConfigurations.routerUrl).Scheme, backend), new Dictionary<string, string> { { "version", clientVersion } });

        result = jsonHttpClient.result;

        if (result != null && result.Count > 0)
        {
            object error = ObjectUtils.firstByPath<object>(result, "code");
            string errorMessage = ObjectUtils.firstByPath<string>(result, "message");
            if (error != null || errorMessage != null)
            {
                yield break;
            }
        }
        else
        {
            yield break;
        }

        Dictionary<string, object> serverData = ObjectUtils.firstByPath<Dictionary<string, object>>(result, "meta.urls");

        Configuration serverSettings = MergeObjectUtility.asObject<Configuration>(serverData);

        if (serverSettings == null || !ObjectUtils.hasRequiredFields(serverSettings, new List<string> { "lobbyServer", "resourceRevisions", "resourceChecksums" }))
        {
            yield break;
        }

        SocialApplication socialApplication = null;

        string environment = "IOS";
        string socialId = string.Empty;
        string gameCenterToken = string.Empty;
        string playServicesToken = string.Empty;

        environment = "Android";
        
        if (_socialAuthentication.serverAuthenticationData != null)
        {
            socialId = _socialAuthentication.user.id;
            playServicesToken = _socialAuthentication.authenticationToken();
        }

        yield return rpcServer.socialAuthentication(new PandaRegistrationContext
        {
            url = serverSettings.lobbyServer,

            id = _userIdentification.getUserId(),
            environment = environment,
            socialId = socialId,
            gameCenterAuthToken = gameCenterToken,
            playServicesAuthToken = playServicesToken
        });

        if (rpcServer.isError)
        {
            yield break;
        }

        if (rpcServer.socialApplicationReply.userId.ToString() != userId)
        {
            MessageBoxWindow.showMessage("dialog/message/description/another_progress_android", () =>
            {
                _isSocialReauth = true;
                restartTheGame(false, "change_account");
            });
        }
    }

    private bool checkBan(long banExpireAt, bool banIsPermanent, string  banReason)
    {
        if (banIsPermanent || _serverTime.instance.nowTimestamp < banExpireAt)
        {
            string msgKey = "dialog/message/description/user_is_banned_detailed";
            string message = _localization.localizedOrKey(msgKey);
            
            string banDuration = string.Empty;
            if (banIsPermanent)
            {
                banDuration = _localization.localizedOrKey("dialog/message/description/ban_time_permanent");
            }
            else
            {
                TimeSpan time = Utils.unixTimeStampToDateTime(banExpireAt) - _serverTime.instance.now;
                banDuration = TimeFormatter.formatTimeOneWord(time);
            }
            
            // getting ban reason
            string reason = _localization.localizedOrKey($"dialog/message/description/ban_reason/{banReason}");

            // formatting fatal error message
            message = string.Format(message, reason, banDuration);

            // show error
            this.showSingleFatalErrorDialog(new string[] { message }, msgKey);
            
            return true;
        }
        
        return false;
    }

    private static List<BulkDownloaderTask> allowedPathAndCurrentLocale(List<BulkDownloaderTask> filteredFiles, List<string> resourceFoldersNames)
    {
        string currentLocale = TheGame.ioc.getClass<ILocalization>().currentLocale;
        string defaultLocale = TheGame.ioc.getClass<IPlatformStuff>().getDefaultLocale();

        List<BulkDownloaderTask> tasks = BulkDownloaderTaskFilter.filter(filteredFiles, delegate(BulkDownloaderTask task)
        {
            string fileName = task.fileName;
            return Utils.startsWith(fileName, resourceFoldersNames) &&
                   (!fileName.StartsWith("/l10n/") ||
                    fileName.Contains(currentLocale) || fileName.Contains(defaultLocale));
        });

        return tasks;
    }

    private List<BulkDownloaderTask> filterABTestFiles(List<BulkDownloaderTask> files, string abTestPath)
    {
        if (string.IsNullOrEmpty(abTestPath))
        {
            return files;
        }

        List<BulkDownloaderTask> filteredFiles = new List<BulkDownloaderTask>(files);

        Dictionary<string, string> replacements = new Dictionary<string, string>
        {
            { abTestPath, string.Empty }
        };

        List<BulkDownloaderTask> abTestFiles = BulkDownloaderTaskFilter.filterStartWith(files, abTestPath);

        for (int i = 0; i < abTestFiles.Count; i++)
        {
            string localFilePath = TaskUtils.transformToLocalPath(abTestFiles[i].fileName, replacements);

            filteredFiles.RemoveAll(task => !task.fileName.Contains(abTestPath) && task.fileName.Contains(string.Format("/{0}", localFilePath)));
        }

        return filteredFiles;
    }

    private void removeObsoleteFiles(string dictPath, string abTestPath)
    {
        List<string> fileList = _filteredFiles.FindAll(x => FileUtility.isPathRelativeTo(x.fileName, dictPath) ||
                                                            FileUtility.isPathRelativeTo(x.fileName, abTestPath))
                       .ConvertAll(x => FileUtility.pathRelativeTo(
                                            FileUtility.pathRelativeTo(x.fileName, dictPath), abTestPath));

        List<string> localFiles = FileUtility.filesTree(_writableStorage)
                                             .ConvertAll(x => FileUtility.toUnixPath(
                                                 FileUtility.pathRelativeTo(x, _writableStorage.writablePath)))
                                             .FindAll(x => !importantFile(x));

        List<string> garbageFiles = new List<string>();

        int localFilesCount = localFiles.Count;
        int filesCount = fileList.Count;
        for (int i = 0; i < localFilesCount; i++)
        {
            string localFile = localFiles[i];
            bool found = false;
            if (i < localFilesCount / 2) //поиск вначале
            {
                for (int j = 0; !found && j < filesCount; j++)
                {
                    found |= string.CompareOrdinal(fileList[j], localFile) == 0;
                }
            }
            else //поиск в конце
            {
                for (int j = filesCount - 1; !found && j >= 0; j--)
                {
                    found |= string.CompareOrdinal(fileList[j], localFile) == 0;
                }
            }

            if (!found)
            {
                garbageFiles.Add(localFile);
            }
        }

        int count = garbageFiles.Count;
        for (int i = 0; i < count; i++)
        {
            _writableStorage.removeFile(garbageFiles[i]);
        }
    }

    private void reloadData()
    {
        _ioc.remove<IBoosterScreenModel>();

        _ioc.forAll<ISimpleLibrary>(library => library.update());
        _assetsCatalogue.read();
        _localization.update();
        _gameModel.loadGameData();
    }

    public void downloadBundles(string bundlesPart, Action onDone, Action onError, bool showFader = true, bool removeSplashScreenAfterDownload = false)
    {
        _homeThread.executeCoroutine(downloadBundlesCoroutine(bundlesPart, onDone, onError, showFader, removeSplashScreenAfterDownload));
    }

    private IEnumerator downloadBundlesCoroutine(string bundlesPart, Action onDone, Action onError, bool showFader, bool removeSplashScreenAfterDownload)
    {
        int bundlesCount = _bundlesDownloader.loadBundlesPart(bundlesPart);

        SplashScreen splashScreen = SceneUtils.objectOfType<SplashScreen>();
        bool splashScreenVisibility = splashScreen != null;

        if (bundlesCount != 0)
        {
            _isResourceDownloaded = true;

            if (splashScreen == null)
            {
                splashScreen = loadSplashScreen();
            }

            _bundlesDownloader.onProgress += bundlesLoadProgress;

            // Обновление данных о загруженных и скачанных бандлах
            {
                _currentDownloadedBundles.Clear();
                _currentLoadedBundles.Clear();

                List<string> loadedFiles = _bundlesDownloader.filesToLoad;
                List<string> downloadedFiles = _bundlesDownloader.downloadedFiles;

                if (_filteredFiles != null)
                {
                    for (int i = 0; i < loadedFiles.Count; i++)
                    {
                        BulkDownloaderTask bundle = _filteredFiles.Find(task => task.fileName.Contains(loadedFiles[i]));
                        if (bundle != null)
                        {
                            _currentLoadedBundles[bundle] = 0;
                        }
                    }

                    for (int i = 0; i < downloadedFiles.Count; i++)
                    {
                        BulkDownloaderTask downloadedBundle = _filteredFiles.Find(task => task.fileName.Contains(downloadedFiles[i]));
                        if (downloadedBundle != null)
                        {
                            _currentDownloadedBundles.Add(downloadedBundle);
                        }
                    }
                }
            }

            if (_effects != null)
            {
                WaitForSignal waitFader = new WaitForSignal();
                _effects.hideFaders(onDone:()=> waitFader.signal());
                yield return waitFader;
            }

            yield return _bundlesDownloader.waitForTasks();

            _bundlesDownloader.onProgress -= bundlesLoadProgress;
            currentBundlesPart = bundlesPart;

            _isResourceDownloaded = false;
        }

        if (_bundlesDownloader.isError)
        {
            Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_bundles, "status/pd", "dl_error");
        }
        else
        {
            Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_bundles, "part/pd", bundlesPart, "status/pd", "dl_finish");
        }

        if (_bundlesDownloader.isError)
        {
            if (onError != null)
            {
                onError();
            }
        }
        else
        {
            if (splashScreen == null)
            {
                splashScreen = SceneUtils.objectOfType<SplashScreen>();
            }

            if (splashScreen != null)
            {
                splashScreen.helpButtonCanvas.sortingOrder = 95;
            }

            if (showFader)
            {
                yield return faderAppear();
            }

            if (!splashScreenVisibility || removeSplashScreenAfterDownload)
            {
                if (splashScreen == null)
                {
                    splashScreen = SceneUtils.objectOfType<SplashScreen>();
                }

                if (splashScreen != null && !_isResourceDownloaded)
                {
                    splashScreen.Destroy();
                }
            }

            onDone();
        }
    }

    private void bundlesLoadProgress(string bundlePath, float progress, bool isDownload, bool isLocalBundle)
    {
        SplashScreen splashScreen = SceneUtils.objectOfType<SplashScreen>();
        
        Dictionary<string, string> loadingLabels = _settings.loadingLabels;

        progress = Mathf.Clamp01(progress);

        float allBundlesSize = 0;
        float downloadedBundlesSize = 0;
        float allDownloadingBundlesSize = 0;
        float downloadingBundlesSize = 0;
        
        BulkDownloaderTask currentBundle = null;
        
        // считаем размеры всех бандлов
        foreach (KeyValuePair<BulkDownloaderTask, float> bundle in _currentLoadedBundles)
        {
            bool ourBundle = bundle.Key.fileName.ToLower().Contains(bundlePath.ToLower());
            
            if (ourBundle)
            {
                currentBundle = bundle.Key;
            }
            
            allDownloadingBundlesSize += bundle.Key.fileSize * bundle.Value;
            allBundlesSize += bundle.Key.fileSize;

            bool isDownloaded = _currentDownloadedBundles.Find(downloaded => downloaded.fileName == bundle.Key.fileName) != null;
            if (isDownloaded)
            {
                downloadingBundlesSize += bundle.Key.fileSize * bundle.Value;
                downloadedBundlesSize += bundle.Key.fileSize;
            }
        }

        // обновление прогресса текущего бандла
        if (currentBundle != null)
        {
            _currentLoadedBundles[currentBundle] = progress;
        }
        
        // отображение размера загрузки текущего бандла
        if (currentBundle != null && splashScreen != null)
        {
            splashScreen.downloadedSize.text = String.Format("{0:N1}/{1:N1} MB", downloadingBundlesSize / 1048576, downloadedBundlesSize / 1048576);
        }

        // отображение прогресс бара
        if (_loadingProgressBar != null)
        {
            _loadingProgressBar.secondValue = 0.5f + Mathf.Lerp(0, 0.45f, allDownloadingBundlesSize / allBundlesSize);
        }

        // отображение надписи
        const string defaultValue = "";
        string progressBarLabel;
        string[] values = bundlePath.Split('/');
        
        if (values.Length >= 2)
        {
            string bundleType = values[1];
            
            if (loadingLabels.TryGetValue(bundleType, out string labelTextKey))
            {
                progressBarLabel = $"{defaultValue}{(isLocalBundle ? string.Empty : " ")}{_localization.localizedOrKey(labelTextKey)}";
            }
            else
            {
                progressBarLabel = splashScreen.progressBarLabel.text;
            }

            if (bundleType == "fonts" && splashScreen != null)
            {
                GUIUtils.initFontLocalization(splashScreen.gameObject);
            }
        }
        else
        {
            progressBarLabel = defaultValue;
        }

        if (splashScreen != null)
        {
            splashScreen.progressBarLabel.text = progressBarLabel;
            splashScreen.downloadedSize.gameObject.SetActive(false);
        }
    }

    private IBulkDownload createDownloader()
    {
        IBulkDownload downloader = (IBulkDownload) _downloaderFactory.create();
        downloader.onProgress += onBulkDownloadProgress;

        return downloader;
    }

    public void showSplashScreenWithError()
    {
        showSplashScreen();
        onBulkDownloadFailed("Additional download");
    }

    private void onBulkDownloadFailed(string error)
    {
        Flogs.SendErrorToFlog("ResourceDownload", "Error", error);
        showSingleFatalErrorDialog(new string[] {"error/cant_download_resources", "message/check_internet"});
    }

    private void onResourceCheckFailed()
    {
        Flogs.SendErrorToFlog("ResourceDownload", "Error", "Resource Check Failed");
        showSingleFatalErrorDialog(new string[] {"error/resource_check_failed"});
    }

    private void onBulkDownloadProgress(float progress)
    {
        _log.Log(LogTag, string.Format("Bulk download: {0}", (int)(progress * 100)));

        if (_loadingProgressBar != null)
        {
            _loadingProgressBar.secondValue = progress / 2;
        }
    }

    private void onServerError(object parameter)
    {
        bool fatal = false;
        string eventName = null;

        XPacket eventObject = parameter as XPacket;

        if (eventObject != null)
        {
            fatal = eventObject.fatal;
            eventName = eventObject.name;
        }

        if (fatal)
        {
            showSingleFatalErrorDialog(new [] { eventName ?? "error/connection_error" });
        }
        else
        {
            _log.LogErrorFormat(LogTag, "non fatal server error occured '{0}'", eventName);
        }
    }

    private void showDirectMessages(object dummy = null)
    {
        Dictionary<string, DirectMessage> dm = _playerState.state.direct_messages;
        if (dm == null)
            return;

        IOrderedEnumerable<KeyValuePair<string, DirectMessage>> toShow = dm.Where(e => e.Value.status == "open").OrderByDescending(e => e.Value.created_at);
        if (toShow.Any())
        {
            foreach (var item in toShow)
            {
                _guiManager.enqueueDialog(() =>
                {
                    DirectMessagePresenter presenter = TheGame.ioc.instantiateWithDependencies<DirectMessagePresenter>();
                    presenter.show(item.Key, item.Value);
                });
            }
        }
    }

    private void updatePurchaseProducts(string concreteProduct = "")
    {
        IStoreBinding storeBinding = TheGame.ioc.getClass<IStoreBinding>();
        Action onUpdateProductSuccess = null;

        if (string.IsNullOrEmpty(concreteProduct))
        {
            onUpdateProductSuccess = OnPurchaseProductsUpdated;
        }

        storeBinding.updateProducts(onUpdateProductSuccess, error =>
        {
            _log.LogError(LogTag, error);
        }, concreteProduct);
    }

    private void OnPurchaseProductsUpdated()
    {
        _isProductsReceived = true;
        triggerUnfinishedTransactions();
    }

    private void triggerUnfinishedTransactions()
    {
        if (_isProductsReceived && _isGameStarted)
        {
            _purchaseProcessor.instance.isSilentMode = true;
            _purchaseProcessor.instance.triggerUnfinishedTransactions();

            if (_offersWaiter == null)
            {
                _offersWaiter = TheGame.ioc.instantiateWithDependencies<OffersWaiter>();
            }
        }
    }

    private void onAuthenticationFailed(object a)
    {
        showSingleFatalErrorDialog(new string[] { "error/authentication_failed", "message/check_internet" });
    }

    private void onConnectionClosed(object a)
    {
        _log.LogFormat(LogTag, "onConnectionClosed with _isReawakening {0}", _isReawakening);

        if (_isReawakening)
        {
            // если проблема возникла во время sleep - перезапускаем игру
            restartTheGame(true, "connection_closed");
        }
        else
        {
            showPhoneReconnectMessage(new string[] { "error/connection_closed", "message/check_internet" });
        }
    }

    private void showPhoneReconnectMessage(string[] errorTexts)
    {
        showSingleFatalErrorDialog(errorTexts);
    }

    private void showSingleFatalErrorDialog(string[] errorTexts, string reason = null)
    {
        if (_fatalErrorShown)
            return;

        _fatalErrorShown = true;

        MessageBoxWindow.showError(errorTexts, "message/reconnect_button", () =>
        {
            string message = "unknown";
            if (!string.IsNullOrEmpty(reason))
            {
                message = reason;
            }
            else if (errorTexts.Length > 0)
            {
                message = errorTexts[0];
            }

            restartTheGame(false, message);
        });
    }

    private void backgroundDownloadDialog(Action onOK, Action onCancel)
    {
        onOK();
    }

    private void onGameStarted(object parameter)
    {
        _isGameStarted = true;
        updatePurchaseProducts();
        triggerUnfinishedTransactions();
        if (_playerState.state.subscriptions != null && _playerState.state.subscriptions.active != null)
        {
            _server.sendMessage(new SMCheck("subscriptions"));
        }

        _homeThread.executeCoroutine(gameStartCoroutine());

        IGameSettingsServer gameSettings = TheGame.ioc.getClass<IGameSettingsServer>();
        if (gameSettings != null)
        { 
            bool checkAccounts = true;
            if(gameSettings.settings.dont_check_android_user_id == 0)
            {
                checkAccounts = true;
            }
            else
            {
                checkAccounts = gameSettings.settings.dont_check_android_user_id == 0;
            }

            if (checkAccounts && !_isSocialReauth && !_isSocialAuthentificated && _socialAuthentication.serverAuthenticationData != null)
            {                
                _homeThread.executeCoroutine(checkAccountIdAndShowMessage());
            }
        }
    }

    private void onGameStartedError(object parameter)
    {
        string error = parameter.ToString();

        showSingleFatalErrorDialog(new[] { error });

        if (error == "user_is_banned")
        {
            Game.Stat.InitStatHelper.sendEvent(Game.Stat.InitStatHelper.InitStep.run_step_client_ban);
        }
    }

    private IEnumerator gameStartCoroutine()
    {
        _gameSettings.initRemote(
            !_playerState.profile.locked,
            _playerState.profile.search_locked,
            _playerState.profile.show_clan_tag,
            _playerState.profile.show_vip,
            _playerState.profile.locale
        );

        SplashScreen splashScreen = SceneUtils.objectOfType<SplashScreen>();
        if (splashScreen != null)
        {
            splashScreen.progressBarLabel.text = _localization.localizedOrKey("loading/done");
            splashScreen.helpButtonCanvas.sortingOrder = 95;
        }

        if (_loadingProgressBar != null)
        {
            _loadingProgressBar.secondValue = 1.0f;
        }
        _dispatcher.executeEvent(EventFinishedLoading);

        DateTime waitTime = DateTime.Now.AddMilliseconds(500);

        while (waitTime > DateTime.Now)
        {
            yield return null;
        }

        _dispatcher.executeEvent("execute_all_quests");
        
        string currentMission = _gameModel.remoteLoad("currentMission");
        
        if (!string.IsNullOrEmpty(currentMission))
        {
            startRegion(currentMission);
        }
        else if (_playerState.state.quests.completed.ContainsKey(IntroQuestName))
        {
            _log.LogError(LogTag, "failed to get currentMission on game start but the tutorial is already finished, loading first region");
            
            var regions = _missionLibrary.keys.FindAll(mission => mission.StartsWith("sc_region"));
            regions.Sort();
            startRegion(regions[0]);
        }
        else
        {
            _log.Log(LogTag, "no current mission while user is still on tutorial waiting for quest to start one");
        }
    }

    public void startRegion(string regionMissionId)
    {
        _gameEffects.showFader(false, null, () =>
        {
            _screenManager.setScreen(regionMissionId);
            SplashScreen destroyScreen = SceneUtils.objectOfType<SplashScreen>();
            if (destroyScreen != null && !_isResourceDownloaded)
            {
                destroyScreen.Destroy();
            }
        }, !_screenManager.checkScreenEnvironmentLoaded(regionMissionId));
    }

    private WaitForSignal faderAppear()
    {
        if (_effects == null)
        {
            return null;
        }

        WaitForSignal signal = new WaitForSignal();
        _effects.showFader(true, null, signal.signal, true);

        return signal;
    }

    private void cleanDicts()
    {
        if (Directory.Exists(_writableStorage.writablePath))
        {
            _log.LogFormat(LogTag, "Clean dict {0}", _writableStorage.writablePath);

            string writableDictPath = _writableStorage.writablePath;;
            DirectoryInfo writableDictDirectoryInfo = new DirectoryInfo(writableDictPath);
            foreach (FileInfo file in writableDictDirectoryInfo.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo subDirectory in writableDictDirectoryInfo.GetDirectories())
            {
                if (subDirectory.Name.ToLower().Contains("localsave"))
                {
                    continue;
                }

                subDirectory.Delete(true);
            }
        }
    }

    private void cleanBundles()
    {
        _log.Log(LogTag, "Clean cache");
        Caching.ClearCache();
    }

    // EXCEPTION LOGGER

    private void initExceptionLogger()
    {
        if (Application.isPlaying && exceptionLogger == null)
        {
            exceptionLogger = new LocalOutputLogThread();
            if (exceptionLogger.startLogging())
            {
                Application.logMessageReceived += logMessageReceived;
            }
            else
            {
                exceptionLogger = null;
            }
        }
    }

    private void shutdownExceptionLogger()
    {
        Application.logMessageReceived -= logMessageReceived;

        if (exceptionLogger != null)
        {
            exceptionLogger.stopLogging();

            exceptionLogger = null;
        }
    }

    private void logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (exceptionLogger != null && type == LogType.Exception)
        {
            exceptionLogger.addLogItem(condition, stackTrace, type);
        }
    }

	// STATS


    private void sendBundlePhase(bool isStart, string bundlesPack, int time)
    {
        StatEvent statEvent = new StatEvent(StatEventType.bundle_load, new List<EventField>());

        statEvent.customFields.Add(new EventField("step", EventFieldType.pd, "bundles_loaded"));
        statEvent.customFields.Add(new EventField("phase_step", EventFieldType.pd, isStart ? "start" : "finish"));
        statEvent.customFields.Add(new EventField("bundle_pack", EventFieldType.pd16, bundlesPack));
        if (time > 0)
        {
            statEvent.customFields.Add(new EventField("time", EventFieldType.ui32, time));
        }

        _stat.sendEvent(statEvent, StatFieldsName.FieldGroups.sender);
    }

    private void sendReconnect(bool isHardReconnect, string reasone, int suspendTime)
    {
        StatEvent statEvent = new StatEvent(StatEventType.client_reconnect, new List<EventField>());

        statEvent.customFields.Add(new EventField("is_hard_reconnect", EventFieldType.ui8, isHardReconnect ? 1 : 0));
        statEvent.customFields.Add(new EventField("reasone", EventFieldType.pd, reasone));
        statEvent.customFields.Add(new EventField("suspend_time", EventFieldType.ui64, suspendTime));

        _stat.sendEvent(statEvent, StatFieldsName.FieldGroups.sender);
    }
}
}
