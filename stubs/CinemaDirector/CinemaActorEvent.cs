// Stand-in for the Cinema Director runtime (CinemaActorEvent: fires once at its Firetime on the actor of its track).
using UnityEngine;

namespace CinemaDirector
{
	public abstract class CinemaActorEvent : TimelineItem
	{
		private bool _fired;

		// The actor is the object of the track that holds the event (its parent).
		public GameObject Actor
		{
			get
			{
				Transform track = transform == null ? null : transform.parent;
				return track == null ? gameObject : track.gameObject;
			}
		}

		public abstract void Trigger(GameObject actor);

		internal override void advance(float runningTime, float deltaTime)
		{
			if (!_fired && runningTime >= Firetime)
			{
				_fired = true;
				Trigger(Actor);
			}
		}

		internal override void resetItem()
		{
			_fired = false;
		}
	}
}
