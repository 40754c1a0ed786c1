/*
 * Opens the level-up window when the accruer holds pending level-up handlers and the moment suits:
 * the region screen is ready and no modal window is showing. It subscribes to onLevelUp in the
 * constructor and unsubscribes in Dispose.
 */
using Core;
using Game;
using Server.Auxiliary;
using UnityEngine;

namespace GameGUI.Windows.LevelUp {
  public class LevelUpWindowWaiter : GameModeWatcherInstance {
    private readonly IRecompenseAccruer _recompenseAccruer;
    private readonly IGUIManager _guiManager;

    public LevelUpWindowWaiter(IGameModeWatcher _gameModeWatcher,
                               IRecompenseAccruer _recompenseAccruer,
                               IGUIManager _guiManager) : base(_gameModeWatcher) {
      this._recompenseAccruer = _recompenseAccruer;
      this._guiManager = _guiManager;

      _recompenseAccruer.onLevelUp += init;
      init();
    }

    public override int order {
      get {
        return 1;
      }
    }

    public override void Dispose() {
      _recompenseAccruer.onLevelUp -= init;
      base.Dispose();
    }

    protected override bool needUpdates() {
      var handlers = _recompenseAccruer.levelUpHandlers;
      return handlers != null && handlers.Count != 0;
    }

    protected override bool momentCame() {
      return _gameModeWatcher.regionScreenReady() &&
             (_guiManager.currentWindow == null || !_guiManager.currentWindow.isModal);
    }

    protected override void onMomentCame() {
      var handlers = _recompenseAccruer.levelUpHandlers;

      LevelUpWindow levelUpWindow = _guiManager.loadWindow<LevelUpWindow>();
      // The accruer's own queue is passed, so the window dequeues from it and it empties as levels
      // are shown.
      levelUpWindow.show(handlers);
    }
  }
}
