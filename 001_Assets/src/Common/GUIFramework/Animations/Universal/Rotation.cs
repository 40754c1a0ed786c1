/*
 * Rotates a target Transform from its current local Euler angles to angles over duration seconds,
 * measured with wall-clock time rather than animator time. On entry each axis target is rewritten
 * so the turn takes the shortest way round. Exit snaps to the final angles.
 */
using System;
using UnityEngine;

namespace GameGUI.Animations
{
	public class Rotation : StateMachineBehaviour
	{
		[NonSerialized] public Vector3 angles;

		[NonSerialized] public Transform target;
		[NonSerialized] public float duration = 1f;

		Vector3 _startAngles;
		DateTime _startTime;
		bool _done;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			_startTime = DateTime.Now;
			_done = false;
			_startAngles = target.transform.localEulerAngles;
			// Example: a start of 350 and a target of 10 give 350 + DeltaAngle(350, 10) = 370, so
			// the lerp turns +20 degrees rather than -340.
			angles = new Vector3(
				minimumAxisRotation(_startAngles.x, angles.x),
				minimumAxisRotation(_startAngles.y, angles.y),
				minimumAxisRotation(_startAngles.z, angles.z));
			base.OnStateEnter(animator, stateInfo, layerIndex);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);

			if (_done) return;

			// Fraction of duration elapsed since entry, independent of the animator's speed; it
			// can exceed 1, so it is clamped below.
			var now = (float)(DateTime.Now - _startTime).TotalSeconds / duration;
			// The frame that reaches 1 still applies the clamped end value; later updates return
			// early.
			_done = now >= 1;

			target.transform.localEulerAngles = Vector3.Lerp(_startAngles, angles, Mathf.Clamp(now, 0f, 1f));
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			target.transform.localEulerAngles = angles;
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

		private float minimumAxisRotation(float start, float end)
		{
			var result = start + Mathf.DeltaAngle(start, end);
			return result;
		}
	}
}
