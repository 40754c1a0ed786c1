/*
 * Animates a RectTransform's sizeDelta from start to end along the state's normalized time. While
 * the state runs, it sets the animator's "Speed" float to 1/duration and restores the previous
 * value on exit. A null target is skipped, and the parameter change still happens.
 */
using System;
using UnityEngine;

namespace GameGUI.Animations
{
	public class SizeDelta: StateMachineBehaviour
	{
		[NonSerialized] public RectTransform target;
		public Vector2 start;
		public Vector2 end;
		[NonSerialized] public float duration = 1f;

		float _speed;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			_speed = animator.GetFloat("Speed");
			// Example: a duration of 0.5 sets Speed to 2. The value saved above is put back in
			// OnStateExit.
			animator.SetFloat("Speed", 1f/duration);
			base.OnStateEnter(animator, stateInfo, layerIndex);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Vector2.Lerp clamps t to 0..1, so normalized time past 1 holds the size at end.
			if (target != null) target.sizeDelta = Vector2.Lerp(start, end, stateInfo.normalizedTime);
			base.OnStateUpdate(animator, stateInfo, layerIndex);
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (target != null) target.sizeDelta = end;
			animator.SetFloat("Speed", _speed);
			base.OnStateExit(animator, stateInfo, layerIndex);
		}
	}
}
