/*
 * Waits for the game mode watcher to report an idle moment, then loads the rate-us window, hands
 * it to the caller's callback and shows it. Its order value is 5.
 */
using GameGUI;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Game.Quest
{
	class ShowRateUsWaiter : GameModeWatcherInstance
    {
        public override int order
        {
            get { return 5; }
        }

        readonly IGUIManager _guiManager;
        Action<RateUsWindow> _onDone;

        public ShowRateUsWaiter(IGameModeWatcher _gameModeWatcher,
            IGUIManager _guiManager) : base(_gameModeWatcher)
        {
            this._guiManager = _guiManager;
        }

        public void init(Action<RateUsWindow> onDone)
        {
            _onDone = onDone;
            // Dispose is appended to the multicast delegate, so it runs after the caller's
            // callback.
            _onDone += _ => Dispose();
            init();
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
            var rateUsWindow = _guiManager.loadWindow<RateUsWindow>();

            // The callback runs before show, so the caller can attach its onRate and onClosing
            // handlers first.
            _onDone(rateUsWindow);
            rateUsWindow.show();
        }
    }
}
