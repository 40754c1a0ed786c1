using System.Collections.Generic;
using Core;
using GameGUI;

namespace Game
{
	// Следит за режимом игры: в каком регионе игрок, свободна ли игра (нет окон, ввод не заблокирован, экран региона готов,
	// камера не летит). Раз в UpdatePeriod проверяет ожидателей из очереди по порядку (order) и запускает тех, чей момент пришёл.
	public class GameModeWatcher : IGameModeWatcher
	{
		private const string LogTag = "GameModeWatcher";

		private const int UpdatePeriod = 200;

		private readonly ILog _log;
		private readonly IScheduler _scheduler;

		private readonly LazyInjection<IGUIManager> _guiManager = new LazyInjection<IGUIManager>();
		private readonly LazyInjection<IGameEffects> _gameEffects = new LazyInjection<IGameEffects>();
		private readonly LazyInjection<ISceneObjects> _sceneObjects = new LazyInjection<ISceneObjects>();

		// все созданные ожидатели
		private readonly List<GameModeWatcherInstance> _registered = new List<GameModeWatcherInstance>();
		// ожидатели, которым есть что делать
		private readonly List<GameModeWatcherInstance> _queue = new List<GameModeWatcherInstance>();

		private string _environmentRegion;

		public GameModeWatcher(ILog log, IScheduler scheduler, IEventDispatcher eventDispatcher)
		{
			_log = log;
			_scheduler = scheduler;

			eventDispatcher.addEventListener("mission_loaded", onMissionLoaded);

			_scheduler.schedule(UpdatePeriod, onUpdateTime, null);
		}

		public string environmentRegion
		{
			get { return _environmentRegion; }
		}

		public void register(GameModeWatcherInstance subscriber)
		{
			_registered.RemoveAll(watcher => watcher.disposed);
			if (!_registered.Contains(subscriber))
			{
				_registered.Add(subscriber);
			}
		}

		public void add(GameModeWatcherInstance subscriber)
		{
			if (_queue.Contains(subscriber))
			{
				return;
			}

			// по порядку order, с равным order - в порядке добавления
			int index = _queue.FindIndex(watcher => watcher.order > subscriber.order);
			if (index < 0)
			{
				_queue.Add(subscriber);
			}
			else
			{
				_queue.Insert(index, subscriber);
			}
		}

		public void remove(GameModeWatcherInstance subscriber)
		{
			_queue.Remove(subscriber);
		}

		// Проверяет ожидателей очереди по порядку; за один раз срабатывает не больше одного
		public void updateWatchers()
		{
			foreach (GameModeWatcherInstance watcher in _queue.ToArray())
			{
				if (!_queue.Contains(watcher))
				{
					continue;
				}

				if (watcher.update())
				{
					_log.LogFormat(LogTag, "Watcher {0} done", watcher.GetType().Name);
					return;
				}
			}
		}

		// Перезапуск игры: очередь пуста, регион не загружен; живые ожидатели снова встают в очередь, если им есть что делать
		public void reset()
		{
			_queue.Clear();
			_environmentRegion = null;

			_registered.RemoveAll(watcher => watcher.disposed);
			foreach (GameModeWatcherInstance watcher in _registered.ToArray())
			{
				watcher.init();
			}
		}

		public bool idleMoment()
		{
			return regionScreenReady() && noInteraction() && !cameraAnimated();
		}

		public bool noInteraction()
		{
			IGUIManager guiManager = _guiManager.safeInstance;
			IGameEffects gameEffects = _gameEffects.safeInstance;
			return guiManager != null && guiManager.currentWindow == null
				&& (gameEffects == null || !gameEffects.inputBlocked);
		}

		public bool cameraAnimated()
		{
			ISceneObjects sceneObjects = _sceneObjects.safeInstance;
			CameraController camera = sceneObjects != null ? sceneObjects.playerCamera as CameraController : null;
			return camera != null && camera.isCameraAnimated;
		}

		public bool regionScreenReady()
		{
			IGUIManager guiManager = _guiManager.safeInstance;
			if (guiManager == null)
			{
				return false;
			}

			RegionScreen screen = guiManager.currentScreen as RegionScreen;
			return screen != null && screen.isReady;
		}

		private void onMissionLoaded(object regionMissionId)
		{
			_environmentRegion = regionMissionId as string;
		}

		private void onUpdateTime(object parameter)
		{
			_scheduler.schedule(UpdatePeriod, onUpdateTime, null);
			updateWatchers();
		}
	}
}
