/*
 * Timeline action that sets the letterbox amount from elapsed time over duration, growing from 0
 * to 1 when showLetterbox is set and shrinking from 1 to 0 otherwise.
 */
using UnityEngine;
using Core;
using Platform;
using Data;
using GameGUI;

namespace CinemaDirector
{
	[CutsceneItem("Other", "Letterbox", CutsceneItemGenre.GlobalItem)]
	public class Letterbox : CinemaGlobalAction
	{
		public bool showLetterbox;
		private readonly LazyInjection<IGameEffects> _gameEffects = new LazyInjection<IGameEffects>();

		public override void Trigger()
		{
			
		}

		public override void UpdateTime(float time, float deltaTime)
		{
			if(showLetterbox)
			{
				_gameEffects.instance.setLetterboxValue(time/this.duration);
			}
			else
			{
				_gameEffects.instance.setLetterboxValue(1f - time/this.duration);
			}
		}

		public override void End()
		{
			// Sets the exact end value, whatever time UpdateTime last received.
			_gameEffects.instance.setLetterboxValue(showLetterbox ? 1 : 0);
		}
	}
}
