/*
 * Game-mode watcher that shows the clan war end screen once a war has finished and the game is
 * idle. warEnd stores the war id and requests a run. When momentCame sees a stored id and an idle
 * moment, onMomentCame requests clan war data and the participating users, expecting two
 * completions. After both arrive it waits five frames and opens ClanWarEndPresenter for that id.
 */
using Core;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.Settings;
using Game;
using Game.Clan.ClanWar;
using GameGUI;
using GameGUI.Notification;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using System.Collections;
using System.Collections.Generic;

public class ClanWarCompleteWaiter : GameModeWatcherInstance
{
    private readonly IClanWarModel _clanWarModel;
    /// <summary>
    /// Completions still pending for the current fetch; above zero, a fetch is under way and
    /// further moments are ignored.
    /// </summary>
    private int _clanWarStartCounter = 0;
    /// <summary>
    /// Empty means no war end is waiting to be shown.
    /// </summary>
    private string _endWarId = string.Empty;

    public ClanWarCompleteWaiter(IGameModeWatcher gameModeWatcher, IGUIManager guiManager,
        IClanWarModel clanWarModel, IPlayerState playerState) : base(gameModeWatcher)
    {
        _clanWarModel = clanWarModel;
        _clanWarModel.onClanWarEnd += warEnd;
    }

    public override int order
    {
        get
        {
            return 4;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        _clanWarModel.onClanWarEnd -= warEnd;
    }

    /// <summary>
    /// A second war end that arrives before the first is shown replaces the stored id.
    /// </summary>
    public void warEnd(string endWarId)
    {
        _endWarId = endWarId;
        runWhenPossible();
    }

    protected override bool needUpdates()
    {
        return true;
    }

    protected override bool momentCame()
    {
        return !string.IsNullOrEmpty(_endWarId) && _gameModeWatcher.idleMoment();
    }

    protected override void onMomentCame()
    {
        var clanWarModel = TheGame.ioc.getClass<IClanWarModel>(false);
        if (_clanWarStartCounter > 0)
        {
            return;
        }
        // Two completions are expected, one from onClanDataReceived and one from the getUsers
        // callback, and each decrements through clanWarDataReceived. Removing the handler before
        // adding it keeps it subscribed only once.
        _clanWarStartCounter = 2;
        clanWarModel.onClanDataReceived -= clanWarDataReceived;
        clanWarModel.onClanDataReceived += clanWarDataReceived;
        var playersData = clanWarModel.getPlayersData();
        var playersIds = new List<string>(playersData.Keys);
        clanWarModel.getClanData();
        TheGame.ioc.getClass<IUsersLibrary>(false).getUsers(() =>
        {
            clanWarDataReceived();
        }, false, true, playersIds.ToArray());
    }

    private void clanWarDataReceived()
    {
        _clanWarStartCounter--;
        if (_clanWarStartCounter == 0)
        {
            IClanWarModel clanWarModel = TheGame.ioc.getClass<IClanWarModel>(false);
            clanWarModel.onClanDataReceived -= clanWarDataReceived;
            TheGame.ioc.getClass<IHomeThreadHelper>(false).executeCoroutine(showWarEnd());
        }
    }

    /// <summary>
    /// The id is copied and cleared before waiting, so momentCame stops firing for this war.
    /// </summary>
    private IEnumerator showWarEnd()
    {
        var endWarId = _endWarId;
        _endWarId = string.Empty;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        var warEndPresenter = Core.IoCHelper.instantiate<ClanWarEndPresenter>();
        warEndPresenter.init(endWarId);
    }
}
