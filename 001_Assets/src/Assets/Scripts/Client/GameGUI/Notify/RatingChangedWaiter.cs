/*
 * Listens for rating changes and, once the game is idle, opens a RatingChange widget showing the
 * rating before the first change and after the latest one. Each event keeps the first old value,
 * replaces the new value and asks the base watcher to run when possible. momentCame holds the
 * widget back for an extra second through a coroutine before allowing it. onMomentCame clears both
 * values once the widget is shown.
 */
using System.Collections;
using Game;
using UnityEngine;

public class RatingChangedWaiter : GameModeWatcherInstance
{
    private readonly GameGUI.IGUILoader _guiLoader;
    private readonly Core.IEventDispatcher _eventDispatcher;
    private readonly IHomeThreadHelper _homeThreadHelper;

    private int? _initialValue;
    private int? _changedValue;

    private bool _isMomentCame;

    public RatingChangedWaiter(IGameModeWatcher gameModeWatcher, GameGUI.IGUILoader guiLoader, Core.IEventDispatcher eventDispatcher, IHomeThreadHelper homeThreadHelper)
        : base(gameModeWatcher)
    {
        _guiLoader = guiLoader;
        _eventDispatcher = eventDispatcher;
        _homeThreadHelper = homeThreadHelper;
        _eventDispatcher.addEventListener("rating_changes", ratingChanges);
    }

    public override int order { get { return 10; } }

    public override void Dispose()
    {
        base.Dispose();
        _eventDispatcher.removeEventListener("rating_changes", ratingChanges);
    }

    /// <summary>
    /// Expects an int array holding the old rating and then the new one; an old value of 0 is
    /// ignored. Repeated changes before display keep the first old value, so 100→110 followed by
    /// 110→125 shows 100 to 125.
    /// </summary>
    private void ratingChanges(object rating)
    {
        int[] ratingArray = rating as int[];
        if (ratingArray[0] == 0)
            return;
        if (!_initialValue.HasValue)
            _initialValue = ratingArray[0];
        _changedValue = ratingArray[1];

        runWhenPossible();
    }

    protected override bool needUpdates()
    {
        return true;
    }

    /// <summary>
    /// The first time the conditions hold, it returns false and schedules another run one second
    /// later. If they still hold on a later check, such as the one that coroutine triggers, the
    /// flag lets it return true. Any failed check resets the flag and restarts the wait.
    /// </summary>
    protected override bool momentCame()
    {
        var momentCame = _initialValue.HasValue
                        && _changedValue.HasValue
                        && _initialValue.Value != _changedValue.Value
                        && _gameModeWatcher.idleMoment();

        //если опыт добавлялся больше одного раза, на экран выводим только последний результат изменения рейтинга
        if (!momentCame)
        {
            _isMomentCame = false;
            return false;
        }

        if (momentCame && !_isMomentCame)
        {
            _isMomentCame = true;
#pragma warning disable 618
            _homeThreadHelper.executeCoroutine(retryRun());
#pragma warning restore 618
            return false;
        }

        _isMomentCame = false;
        return true;
    }

    //рандом по времени запуска метода на клиенте при вполне вероятном одновременом запуске стартового экрана и первоначального запуска GameModeWatcher'a
    private IEnumerator retryRun()
    {
        yield return new WaitForSeconds(1);
        runWhenPossible();
    }

    protected override void onMomentCame()
    {
        var ratingChange = _guiLoader.loadWidget<GameGUI.RatingChange>();
        ratingChange.init(_initialValue.Value, _changedValue.Value);
        _initialValue = null;
        _changedValue = null;
    }
}
