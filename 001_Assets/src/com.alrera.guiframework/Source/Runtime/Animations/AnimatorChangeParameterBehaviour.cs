/*
 * Variant of AnimatorBehaviour that applies the configured parameter to the animator running the
 * state instead of broadcasting it from the sender.
 */
using UnityEngine;

namespace GameGUI.Animations
{
	public class AnimatorChangeParameterBehaviour : AnimatorBehaviour
	{
		private Animator _animator;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			// Stored so that fireOnce, which gets no animator argument, can reach it.
			_animator = animator;
		}

		protected override void fireOnce()
		{
			if (_fired) return;

			_animator.set(serializedParameter());
			_fired = true;
		}
	}
}
