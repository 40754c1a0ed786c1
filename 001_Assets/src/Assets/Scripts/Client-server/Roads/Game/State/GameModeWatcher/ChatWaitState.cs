/*
 * Waits until the player's level meets the chat level requirement and the game mode watcher
 * reports an idle moment. It then dispatches "chat_enabled" once and disposes itself. Level
 * changes arrive through the "level_up" event, which is subscribed in the constructor and
 * unsubscribed in Dispose.
 */
using GameGUI.Windows.Clan;
using GameGUI.Windows.Chat;

public class ChatEnabledCompleteWaiter : Game.GameModeWatcherInstance
{
    private readonly IRequestHeroModel _requestHeroModel;
    private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();

    /// <summary>
    /// Starts true, so the event fires at the first idle moment unless a level-up reports a level
    /// below the requirement.
    /// </summary>
    private bool _isChatEnabled = true;

    public ChatEnabledCompleteWaiter(Game.IGameModeWatcher gameModeWatcher) : base(gameModeWatcher)
    {
        _eventDispatcher.instance.addEventListener("level_up", changeLvl);
    }

    public override int order
    {
        get { return 7; }
    }

    public override void Dispose()
    {
        base.Dispose();

        _eventDispatcher.instance.removeEventListener("level_up", changeLvl);
    }

    public void changeLvl(object obj)
    {
        // The level_up payload is expected to be a boxed int.
        var lvl = (int)obj;
        _isChatEnabled = lvl >= ChatHelper.chatData.req_level;
        if (_isChatEnabled)
            runWhenPossible();
    }

    protected override bool needUpdates()
    {
        return true;
    }

    protected override bool momentCame()
    {
        return _gameModeWatcher.idleMoment();
    }

    protected override void onMomentCame()
    {
        if (_isChatEnabled)
        {
            _eventDispatcher.instance.executeEvent("chat_enabled", null);
            // Disposing after dispatch makes the event fire once and removes the level listener.
            Dispose();
        }
    }
}
