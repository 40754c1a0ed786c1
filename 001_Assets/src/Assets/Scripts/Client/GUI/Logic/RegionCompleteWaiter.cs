/*
 * Announces completed region quests one at a time. The watcher base is told updates are needed
 * while the accruer's handler queue is non-empty. The moment comes once the region screen is ready
 * and no modal window is open. The next quest is then dequeued, logged and dispatched as the
 * region_complete event. init is called again after each dispatch and whenever the accruer raises
 * onRegionCompleted, so quests that are still queued get handled later.
 */
using Core;
using Game;
using Game.Quest;
using Server.Auxiliary;

namespace GameGUI.Windows.RegionComplete
{
    // Пока открыт экран региона: завершённые квесты прохождения регионов (их копит IRecompenseAccruer)
    // по одному, в свободный момент на экране региона, объявляются событием "region_complete"
    public class RegionCompleteWaiter : GameModeWatcherInstance
    {
        private const string LogTag = "RegionCompleteWaiter";

        private readonly IRecompenseAccruer _recompenseAccruer;
        private readonly IGUIManager _guiManager;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly ILog _log;

        public RegionCompleteWaiter(IGameModeWatcher gameModeWatcher, IRecompenseAccruer recompenseAccruer,
            IGUIManager guiManager, IEventDispatcher eventDispatcher, ILog log) : base(gameModeWatcher)
        {
            _recompenseAccruer = recompenseAccruer;
            _guiManager = guiManager;
            _eventDispatcher = eventDispatcher;
            _log = log;

            _recompenseAccruer.onRegionCompleted += init;
            // This first call covers quests queued before the subscription above existed.
            init();
        }

        public override void Dispose()
        {
            // Detaching here stops the accruer's event from reaching a disposed waiter.
            _recompenseAccruer.onRegionCompleted -= init;
            base.Dispose();
        }

        protected override bool needUpdates()
        {
            var handlers = _recompenseAccruer.regionCompletionHandlers;
            return handlers != null && handlers.Count != 0;
        }

        protected override bool momentCame()
        {
            return _gameModeWatcher.regionScreenReady() &&
                   (_guiManager.currentWindow == null || !_guiManager.currentWindow.isModal);
        }

        protected override void onMomentCame()
        {
            QuestWrapper quest = _recompenseAccruer.regionCompletionHandlers.Dequeue();
            _log.LogFormat(LogTag, "region completion quest '{0}' handled", quest.template.id);
            _eventDispatcher.executeEvent("region_complete", quest);
            // Calling init again gives each remaining queued quest its own later moment instead of
            // dispatching them all at once.
            init();
        }
    }
}
