/*
 * Shared base for timed battle mediators: it warns the player before an attack when little time
 * remains, and it shows a countdown hint during battle. Subclasses supply the remaining seconds
 * and the warning text. showPrepareScreen registers this object as the attack confirmer, so the
 * prepare presenter routes attacks through confirmAttack. startBattle either schedules the hint or
 * shows it at once. closeTimeHint and cancelBattle tear down the hint widget and any scheduled
 * hint task.
 */
using GameGUI;
using GameGUI.Windows;
using Game.Battle;
using Core;
using Data.Server.Battle;
using System;

public abstract class GUITimerBattleMediator:GUIBaseBattleMediator, IGUIBattleAttackConfirm
{
    /// <summary>
    /// Threshold in seconds. Below it attacks need confirmation and the hint appears at once; above
    /// it the hint is scheduled to appear when this many seconds remain.
    /// </summary>
    private const int SecondsToTimerHint = 300;
    private GameGUI.TimerHint _timerHint;
    private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
    /// <summary>
    /// Handle of the pending delayed hint, kept so closeTimeHint can remove it from the scheduler.
    /// </summary>
    private ISchedulerTask _timerHintTask;
    private readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();
    private readonly LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();

    protected abstract int _timeLeft { get; }
    protected abstract string _timeConfirmLocalization { get; }

    private readonly LazyInjection<Platform.IPlatformStuff> _platform = new LazyInjection<Platform.IPlatformStuff>();

    public GUITimerBattleMediator(ILog log,
          Game.IGameModel gameModel,
          GameGUI.IGUIManager guiManager,
          Game.IGOHeroFactory heroFactory):
        base (log,gameModel,guiManager,heroFactory)
    {
    }

    public void confirmAttack(Action callback)
    {
        int timeLeft = _timeLeft;
        // With 200 seconds left and the prepare window available, the OK/Cancel warning is shown
        // and the callback is handed to it; with 400 seconds left, or no prepare window, the
        // attack proceeds immediately.
        if (timeLeft < SecondsToTimerHint && _parameters.isPrepareWindowAvailable)
        {
            var messageParams = new GameGUI.MessageBoxWindow.Params
            {
                titleType = GameGUI.MessageBoxWindow.TitleType.message,
                descriptionLocale = _timeConfirmLocalization,
                buttonType = GameGUI.MessageBoxWindow.ButtonsType.OkCancel,
            };
            GameGUI.Windows.SimpleWarningWindow.show(messageParams, callback);
        }
        else
        {
            callback();
        }
    }

    protected override void showPrepareScreen()
    {
        base.showPrepareScreen();
        if (null != _preparePresenter)
        {
            _preparePresenter.setBattleAttackConfirmer(this);
        }
    }

    protected override void startBattle(BattleScreen screen)
    {
        base.startBattle(screen);
        int timeLeft = _timeLeft;
        // Example: with 900 seconds left, the timeout is 600000 ms, and the hint fires with 300 as
        // its seconds argument. Values at or below the threshold, or at or above the upper bound,
        // take the else branch and show the hint now.
        if (timeLeft > SecondsToTimerHint && timeLeft < 31536000)
        {
            int timeout = (timeLeft - SecondsToTimerHint)*1000;
            if (timeout > 0)
            {
                _timerHintTask = _scheduler.instance.schedule(timeout, showTimerHintTask, SecondsToTimerHint);
            }
        }
        else
        {
            showTimerHintTask(timeLeft);
        }
    }

    protected override void onBattleEnd()
    {
        closeTimeHint();
    }

    /// <summary>
    /// The argument is typed object because the scheduler passes it through as its task argument;
    /// it is unboxed to int here.
    /// </summary>
    protected void showTimerHintTask(object secondsLeft)
    {
        if (false == GameGUI.TimerHint.canBeShown((int)secondsLeft, this.battleType.ToString()))
        {
            return;
        }
        
        // An existing shared instance is reused first; a new widget is loaded into the global
        // topping container only when none exists.
        if( _timerHint == null)
        {
            _timerHint = GameGUI.TimerHint.getInstance();
        }

        if( null == _timerHint)
        { 
            _timerHint = _guiLoader.instance.loadWidget<GameGUI.TimerHint>( GUICanvasGlobalContainer.instance._toppingContainer.transform,false); 
        }

        GameGUI.TimerHint.Position position = GameGUI.TimerHint.Position.Top;
        _timerHint.show(position, (int)secondsLeft, this.battleType.ToString());
    }

    protected void closeTimeHint()
    {
        // The hint is disabled only while it is active and not flagged for reconnect.
        if (_timerHint != null && _timerHint.gameObject.activeSelf && !_timerHint.isReconnect)
        {
            Platform.SceneUtils.disableDestroy(_timerHint);
        }
        if (_timerHintTask != null) _scheduler.instance.remove(_timerHintTask);
    }
    
    protected int getTimeLeftForServerTime(long serverEndTime)
    {
        // The result is in the same unit as the server's nowTimestamp, narrowed to int; an end
        // time in the past yields a negative value.
        return (int)(serverEndTime - _serverTime.instance.nowTimestamp);
    }

    protected void cancelBattle( string msgLocalization )
    {
        closeTimeHint();
        // During battle, the message's close action returns to the previous screen, the running
        // controller is paused and cancelled, and the server is told. Before battle, only the
        // prepare presenter is closed with the warning.
        if (_guiManager.currentScreen is GameGUI.BattleScreen)
        {
            GameGUI.MessageBoxWindow.showMessage(msgLocalization, () =>
            {
                _guiManager.openPreviousScreen();
            }, false);
            if (Game.Battle.BattleController.instance != null)
            {
                _eventDispatcher.executeEvent("shot_paused", null);
                Game.Battle.BattleController.instance.cancelBattle();
            }
            _battleServer.sendCancelBattle();
        }
        else if (_preparePresenter != null)
        {
            _preparePresenter.closeWithWarningBox(msgLocalization);
        }
    }
}
