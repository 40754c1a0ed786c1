/*
 * Unity start-up component that resets the game's services and then opens the server connection.
 * Start records the user id, sends a one-time "Start" flog, resets static and service state, and
 * clears input blocks. It calls connect last, so every reset has finished before the connection
 * begins.
 */
using GameGUI;
using GameGUI.Animations;
using Platform;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Core;
using Game.Stat;

public class Bootstrap : MonoBehaviour
{
    const string LogTag = "Bootstrap";

    public Text serverConfiguration;

    public Text userId;

    ISettings _settings;

    IGameController _gameController;

    void Start()
    {
        var userService = TheGame.ioc.getClass<IUserIdentification>();
        var storage = TheGame.ioc.getClass<IWritableStorage>();
        // Overwritten on every start with the user id passed through MD5.Encrypt.
        storage.writeText("localsave/user_id", MD5.Encrypt(userService.getUserId()));

        // Only the file's existence matters; its empty contents mark that the "Start" flog was
        // already sent, so later starts skip it.
        var flagStartFlogsExist = storage.fileExists("localsave/flag_StartFlogsSended");
        if (!flagStartFlogsExist)
        {
            Flogs.SendErrorToFlog("Start");
            storage.writeText("localsave/flag_StartFlogsSended", string.Empty);
        }

        InitStatHelper.sceneOpenedSended = false;

        AnimatorSync.reset();

        _settings = TheGame.ioc.getClass<ISettings>();

        var log = TheGame.ioc.getClass<ILog>();
        // Without local settings the method stops here, so services are not reset and no
        // connection is made.
        if (_settings.localSettings == null)
        {
            log.Log(LogTag, "FIRST START! Please go to Window/Local Settings Editor and type a nick name.");
            return;
        }

        IGUIManager gui = TheGame.ioc.getClass<IGUIManager>();
        var home = TheGame.ioc.getClass<IHomeThreadHelper>();
        _gameController = TheGame.ioc.getClass<IGameController>();

        (TheGame.ioc.getClass<GameGraphics.IQualityManager>()).initManager();

        TheGame.ioc.getClass<IGameModeWatcher>().reset();
        TheGame.ioc.getClass<Game.Mission.IRegionObjectsInteractor>().stopInteraction();
        home.clean();
        gui.reset();
        _gameController.reset();

        clearAllBlocks();

        Platform.PermanentGameObjects.refreshGlobalGameobjects();

        // Restores normal game speed in case an earlier scene left time paused or scaled.
        Time.timeScale = 1.0f;
        AudioHelper.fireAudioEvent("MuteSounds", AudioHelper.AudioEventType.General);

        _gameController.connect();
    }

    private void clearAllBlocks()
    {
        var gef = TheGame.ioc.getClass<IGameEffects>();
        gef.unblockInputFromAll();
        gef.badConnection(false, "bootstrap");

        var client = TheGame.ioc.getClass<Server.Auxiliary.IClientWithUI>();
        client.endUIBlock();
    }
}
