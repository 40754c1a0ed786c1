/*
 * Shows the VIP level-up window once it can appear without interrupting anything. The model's
 * level-up event re-runs init through the home thread helper. needUpdates reports whether the
 * model holds pending level changes. momentCame requires the region screen to be ready, no window
 * to be open and input not to be blocked. onMomentCame opens the window and, on close, reports the
 * shown types back to the model.
 */
using GameGUI.Windows.VIPStatus;
using Game;
using System.Collections.Generic;
using Data.GameObjects;

namespace GameGUI.Windows.VIPStatusLevelUp
{
    public class VIPStatusLevelUpWindowWaiter : GameModeWatcherInstance
    {
        private readonly IVIPStatusModel _model;
        private readonly IGUIManager _guiManager;
        private readonly IHomeThreadHelper _homeThreadHelper;
        private readonly IGameEffects _gameEffects;

        public VIPStatusLevelUpWindowWaiter(IGameModeWatcher gameModeWatcher, IVIPStatusModel model, IGUIManager guiManager, 
            IHomeThreadHelper homeThreadHelper, IGameEffects gameEffects) : base(gameModeWatcher)
        {
            _model = model;
            _guiManager = guiManager;
            _homeThreadHelper = homeThreadHelper;
            _gameEffects = gameEffects;
            
            _model.onLevelUp += onLevelUp;
            init();
        }

        public override int order { get { return 1; } }

        public override void Dispose()
        {
            // Unsubscribing here keeps the model from calling back into a disposed waiter.
            _model.onLevelUp -= onLevelUp;
            base.Dispose();
        }

        protected override bool needUpdates()
        {
            var levelUpdated = _model.levelUpdated;
            return levelUpdated != null && levelUpdated.Count > 0;
        }

        protected override bool momentCame()
        {
            return _gameModeWatcher.regionScreenReady() &&
                   _guiManager.currentWindow == null &&
                   !_gameEffects.inputBlocked;
        }
        
        protected override void onMomentCame()
        {
            VIPStatusLevelUpWindow window = _guiManager.loadWindow<VIPStatusLevelUpWindow>();
            // The snapshot is needed because the window pops entries off the very list passed to
            // show. Without it, levelUpShown would receive an emptied list.
            List<GOVIPStatusType> copy = new List<GOVIPStatusType>(_model.levelUpdated);
            window.onClosed += (IGUIView _) =>
            {
                _model.levelUpShown(copy);
            };
            window.show(_model.levelUpdated);
        }
        
        private void onLevelUp(GOVIPStatusType type, int __)
        {
            // The event arguments are ignored; init is marshalled through the home thread helper
            // rather than run on the caller's thread.
            _homeThreadHelper.execute(_ =>
            {
                init();
            });
        }
    }
}
