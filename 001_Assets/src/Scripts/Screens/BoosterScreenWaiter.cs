/*
 * Delays the booster screen until the game mode watcher reports the region screen ready. It then
 * blocks input under the BoosterScreen sender and hands a queue copy of the boosters to
 * BoosterScreenPresenterHelper; the presenter later lifts that block.
 */
using System.Collections.Generic;
using Common;
using Core;
using Game;

namespace GameGUI.Screens
{
	public class BoosterScreenWaiter : GameModeWatcherInstance
	{
		readonly IGameEffects _gameEffects;
		readonly IEventDispatcher _eventDispatcher;

		List<BoosterWrapper> _boosters;
		bool _isStarted;

		public BoosterScreenWaiter(IGameModeWatcher _gameModeWatcher, IGameEffects gameEffects, IEventDispatcher eventDispatcher)
			: base(_gameModeWatcher)
		{
			_gameEffects = gameEffects;
			_eventDispatcher = eventDispatcher;
		}

		public override int order { get { return 0; } }

		public void init(List<BoosterWrapper> boosters)
		{
			_boosters = boosters;
			init();

			if (!_isStarted)
				_gameEffects.unblockInput(BlockSender.BoosterScreen);
		}

		protected override bool needUpdates()
		{
			// Keeps watching while any booster is unopened or its handle is not disposed, and
			// stops once started so the screen opens only once.
			return _boosters.has(item => !item.isOpened || !item.handle.disposed) && !_isStarted;
		}

		protected override bool momentCame()
		{
			return _gameModeWatcher.regionScreenReady();
		}

		protected override void onMomentCame()
		{
			_isStarted = true;
			_gameEffects.blockInput(false, null, BlockSender.BoosterScreen);
			BoosterScreenPresenterHelper.showBoosterItems(new Queue<BoosterWrapper>(_boosters));
		}
	}
}
