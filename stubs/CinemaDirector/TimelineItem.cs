// Stand-in for the Cinema Director runtime (TimelineItem: an item placed on a cutscene's timeline at its Firetime).
using UnityEngine;

namespace CinemaDirector
{
	public class TimelineItem : MonoBehaviour
	{
		public float firetime;

		public float Firetime { get { return firetime; } set { firetime = value; } }

		// The cutscene that holds this item.
		public Cutscene Cutscene { get { return this.GetComponentInParent<Cutscene>(); } }

		// The cutscene moves the item to its running time.
		internal virtual void advance(float runningTime, float deltaTime) { }

		// The cutscene ended: an item still running ends.
		internal virtual void finishItem() { }

		// The cutscene was stopped: an item still running stops.
		internal virtual void stopItem() { }

		// The cutscene rewinds: the item can fire again.
		internal virtual void resetItem() { }
	}

	public class TimelineAction : TimelineItem
	{
		public float duration;

		public float Duration { get { return duration; } set { duration = value; } }
		public float EndTime { get { return firetime + duration; } }
	}
}
