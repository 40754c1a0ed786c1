/*
 * Waits for a quiet moment to show the completion window for a finished hero request. A request id
 * is queued either at construction, taken from the first entry in requests_finalize, or when the
 * model raises onRequestCompleted for a request not yet shown. Once the game mode watcher reports
 * an idle moment, a RequestHeroPresenter opens the window. The id is then cleared so the window is
 * not opened again for it.
 */
using Data;
using Data.GameObjects.Clan;
using Game;
using Core;
using Data.GameObjects;
using Common;
using GameGUI.Windows.Clan;

public class RequestHeroCompleteWaiter : GameModeWatcherInstance
{
    private readonly IRequestHeroModel _requestHeroModel;
    private readonly IPlayerState _playerState;
    private string _requestId;

    public RequestHeroCompleteWaiter(IGameModeWatcher gameModeWatcher, IRequestHeroModel requestHeroModel, IPlayerState playerState) : base(gameModeWatcher)
    {
        _requestHeroModel = requestHeroModel;
        _playerState = playerState;
        _requestHeroModel.onRequestCompleted += requestCompleted;
        if (_playerState.state.clan.requests_finalize.Count > 0)
        {
            _requestId = Common.Utils.first(_playerState.state.clan.requests_finalize).Key;
            runWhenPossible();
        }
    }

    public override int order
    {
        get
        {
            return 7;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Unsubscribes so the model stops calling requestCompleted after disposal.
        _requestHeroModel.onRequestCompleted -= requestCompleted;
    }

    public void requestCompleted(string requestId)
    {
        if(_playerState.state.clan.requests_finalize.ContainsKey(requestId))
        {
            var data = _playerState.state.clan.requests_finalize[requestId];
            if (!data.isShow)
            {
                // Only one id is held, so a second completion arriving before the moment comes
                // replaces the first.
                _requestId = requestId;
                runWhenPossible();
            }
        }
    }

    protected override bool needUpdates()
    {
        return true;
    }
    
    protected override bool momentCame()
    {
        // Fires only when an id is queued and the watcher reports an idle moment.
        return !string.IsNullOrEmpty(_requestId) && _gameModeWatcher.idleMoment();
    }
    
    protected override void onMomentCame()
    {
        var presenter = IoCHelper.instantiate<RequestHeroPresenter>();
        presenter.showRequestCompleteWindow(_requestId);
        // Cleared after showing so momentCame returns false until another request is queued.
        _requestId = null;
    }
}
