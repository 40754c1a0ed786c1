// Stand-in for the Cinema Director runtime (CinemaGlobalEvent: fires once at its Firetime).
namespace CinemaDirector
{
	public abstract class CinemaGlobalEvent : TimelineItem
	{
		private bool _initialized;
		private bool _fired;

		public virtual void Initialize() { }

		public abstract void Trigger();

		internal override void advance(float runningTime, float deltaTime)
		{
			if (!_initialized)
			{
				_initialized = true;
				Initialize();
			}
			if (!_fired && runningTime >= Firetime)
			{
				_fired = true;
				Trigger();
			}
		}

		internal override void resetItem()
		{
			_fired = false;
		}
	}
}
