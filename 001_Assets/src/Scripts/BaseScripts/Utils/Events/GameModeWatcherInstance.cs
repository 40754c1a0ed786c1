using System;

namespace Game
{
	// Ожидатель подходящего момента игры (нет окон, экран региона готов...): пока ему есть что делать (needUpdates),
	// он стоит в очереди IGameModeWatcher; когда момент пришёл (momentCame), выполняет onMomentCame и выходит из очереди.
	public abstract class GameModeWatcherInstance : IDisposable
	{
		protected readonly IGameModeWatcher _gameModeWatcher;

		// порядок проверки среди ожидателей: меньший раньше
		public virtual int order { get { return 0; } }

		public bool disposed { get; private set; }

		protected GameModeWatcherInstance(IGameModeWatcher gameModeWatcher)
		{
			_gameModeWatcher = gameModeWatcher;
			_gameModeWatcher.register(this);
		}

		protected abstract bool needUpdates();

		protected abstract bool momentCame();

		protected abstract void onMomentCame();

		// встать в очередь, если есть что делать
		public void init()
		{
			if (disposed || !needUpdates())
				return;

			_gameModeWatcher.add(this);
		}

		// выполнить сразу, если момент уже пришёл (true), иначе встать в очередь (false)
		public bool runWhenPossible()
		{
			if (disposed || !needUpdates())
				return false;

			if (momentCame())
			{
				onMomentCame();
				return true;
			}

			_gameModeWatcher.add(this);
			return false;
		}

		// зовёт IGameModeWatcher для каждого ожидателя из очереди; true, если ожидатель отработал
		public bool update()
		{
			if (disposed || !needUpdates())
			{
				_gameModeWatcher.remove(this);
				return false;
			}

			if (!momentCame())
				return false;

			_gameModeWatcher.remove(this);
			onMomentCame();
			return true;
		}

		public virtual void Dispose()
		{
			if (disposed)
				return;

			disposed = true;
			_gameModeWatcher.remove(this);
		}
	}
}
