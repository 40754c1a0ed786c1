// Stand-in for the Cinema Director runtime (CinemaGlobalAction: an action with a start, a length and an end).
namespace CinemaDirector
{
	public abstract class CinemaGlobalAction : TimelineAction
	{
		private bool _started;
		private bool _ended;

		public abstract void Trigger();

		// time: time since the action started.
		public virtual void UpdateTime(float time, float deltaTime) { }

		public abstract void End();

		public virtual void Stop() { }

		internal override void advance(float runningTime, float deltaTime)
		{
			if (_ended || runningTime < Firetime)
			{
				return;
			}
			if (!_started)
			{
				_started = true;
				Trigger();
			}
			if (runningTime < EndTime)
			{
				UpdateTime(runningTime - Firetime, deltaTime);
				return;
			}
			UpdateTime(Duration, deltaTime);
			_ended = true;
			End();
		}

		internal override void finishItem()
		{
			if (_started && !_ended)
			{
				_ended = true;
				End();
			}
		}

		internal override void stopItem()
		{
			if (_started && !_ended)
			{
				_ended = true;
				Stop();
			}
		}

		internal override void resetItem()
		{
			_started = false;
			_ended = false;
		}
	}
}
