// Stand-in for the Cinema Director runtime (CinemaShot: a camera shot on the shot track, with the game's onTrigger/onEnd).
using System;
using UnityEngine;

namespace CinemaDirector
{
	public class CinemaShot : CinemaGlobalAction
	{
		public Camera shotCamera;
		// The game's plugin keeps the shot's depth-of-field choice on the shot.
		public bool isNearDOF;

		public event Action<CinemaShot> onTrigger;
		public event Action<CinemaShot> onEnd;

		public override void Trigger()
		{
			onTrigger?.Invoke(this);
		}

		public override void End()
		{
			onEnd?.Invoke(this);
		}

		public override void Stop()
		{
			End();
		}
	}
}
