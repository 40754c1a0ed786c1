// Stand-in for the Cinema Director runtime (TimeScaleCurveAction: slow motion along a curve, with the game's QTE switches).
using UnityEngine;

namespace CinemaDirector
{
	public class TimeScaleCurveAction : CinemaGlobalAction
	{
		// Time.timeScale over the action's time.
		public AnimationCurve curve;
		public bool isQTESlowmo;
		public bool mandatorySlowmo;

		private bool _slowMoOn;
		private bool _running;
		private float _timeScaleBefore = 1f;

		// The slow motion applies only once turned on for this play.
		public void turnOnSlowMo()
		{
			_slowMoOn = true;
		}

		// Leaves the slow motion now, as it would be left at its end.
		public void StopAndGoToEnd()
		{
			if (_running)
			{
				End();
			}
			_slowMoOn = false;
		}

		public override void Trigger()
		{
			_running = true;
			_timeScaleBefore = Time.timeScale;
		}

		public override void UpdateTime(float time, float deltaTime)
		{
			if (_running && _slowMoOn && curve != null)
			{
				Time.timeScale = System.Math.Max(0f, curve.Evaluate(time));
			}
		}

		public override void End()
		{
			if (_running && _slowMoOn)
			{
				Time.timeScale = _timeScaleBefore;
			}
			_running = false;
		}

		public override void Stop()
		{
			End();
			_slowMoOn = false;
		}
	}
}
