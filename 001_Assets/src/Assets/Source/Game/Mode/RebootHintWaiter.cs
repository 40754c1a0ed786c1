/*
 * The game-mode watcher polls this class. needUpdates keeps it active while the reboot countdown
 * is positive, momentCame fires on each change of the current screen, and onMomentCame reuses or
 * loads the single TimerHint. Battle screens get the top hint without counting it; other screens
 * add to timesShown in the model.
 */
using GameGUI;
using Platform;
using static Game.SceneObjects;
using UnityEngine;

namespace Game {
  /// <summary>
  /// Показывает таймер ребута при смене экрана: в бою — сверху, вне боя — по центру, но не больше ShowTimes раз.
  /// </summary>
  class RebootHintWaiter : GameModeWatcherInstance {
    private IRebootHintModel _rebootHintModel;
    private TimerHint _rebootHint;
    private IGUIScreen _lastRebootDisplayedScreen;

    private const int ShowTimes = 3;

    private readonly IGUIManager _guiManager;
    private readonly IGUILoader _guiLoader;

    public RebootHintWaiter(IGameModeWatcher _gameModeWatcher, IGUIManager _guiManager, IGUILoader _guiLoader) : base(_gameModeWatcher) {
      this._guiManager = _guiManager;
      this._guiLoader = _guiLoader;
    }

    public override int order {
      get { return -1; }
    }

    public void init(IRebootHintModel rebootHintModel) {
      _rebootHintModel = rebootHintModel;
      // Runs the parameterless init again whenever the model's reboot time updates, and once right
      // now; Dispose removes the subscription.
      _rebootHintModel.onRebootTimeUpdated += init;
      init();
    }

    public override void Dispose() {
      _rebootHintModel.onRebootTimeUpdated -= init;
      base.Dispose();
    }

    protected override bool needUpdates() {
      bool need = _rebootHintModel.secondsTillReboot > 0;
      // Once the countdown reaches zero, a hint still showing the reconnect type is removed.
      if (!need && _rebootHint != null && _rebootHint.isReconnect) {
        _rebootHint.disableDestroy();
      }
      return need;
    }

    protected override bool momentCame() {
      IGUIScreen prevDisplayed = _lastRebootDisplayedScreen;
      _lastRebootDisplayedScreen = _guiManager.currentScreen;
      // The current screen is recorded on every call, so only a switch to a different non-null
      // screen counts; staying on one screen fires only once.
      return _lastRebootDisplayedScreen != null && prevDisplayed != _guiManager.currentScreen;
    }

    protected override void onMomentCame() {
      if (_rebootHint == null) {
        _rebootHint = TimerHint.getInstance();
      }
      if (_rebootHint == null) {
        _rebootHint = _guiLoader.loadWidget<TimerHint>(SceneObjectInstance<GUICanvasGlobalContainer>.instance._toppingContainer.transform);
      }

      if (_guiManager.currentScreen is BattleScreen) {
        // In battle, the hint gives way to an active hint of another type that ends sooner.
        if (TimerHint.canBeShown(_rebootHintModel.secondsTillReboot, TimerHint.Reconnect)) {
          _rebootHint.show(TimerHint.Position.Top, _rebootHintModel.secondsTillReboot, TimerHint.Reconnect);
        }
      } else if (_rebootHintModel.timesShown < ShowTimes) {
        _rebootHint.show(TimerHint.Position.Center, _rebootHintModel.secondsTillReboot, TimerHint.Reconnect);
        _rebootHintModel.timesShown++;
      } else if (_rebootHint.isReconnect) {
        _rebootHint.hide();
      }
    }
  }
}
