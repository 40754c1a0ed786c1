/*
 * Timeline action that drives the screen fader from its time. The value rises from 0 to 1 when
 * fadeIn is set and falls from 1 to 0 otherwise, and End snaps it to the exact final value.
 */
using UnityEngine;
using CinemaDirector;
using Core;
using Game;
using GameGUI;
using Data;

namespace CinemaDirector
{
	[CutsceneItem("Other", "Fader", CutsceneItemGenre.GlobalItem)]
	public class Fader : CinemaGlobalAction
	{
		public bool fadeIn = false;

		private LazyInjection<IGameEffects> _gameEffects = new LazyInjection<IGameEffects>();

		public override void Trigger()
		{
		}

		public override void UpdateTime(float time,float deltaTime)
		{
			base.UpdateTime(time, deltaTime);
            if (fadeIn)
            {
				_gameEffects.instance.setFaderValue(time/this.duration);
            }
            else
            {
				// For a duration of 2 at time 0.5, this gives 0.75.
				_gameEffects.instance.setFaderValue(1f - time/this.duration);
            }
		}
		public override void End()
		{
			_gameEffects.instance.setFaderValue(fadeIn ? 1 : 0);
		}
	}
}
