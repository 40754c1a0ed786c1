/*
 * Registers the animator and state with AnimatorSync on every other entry into the state and
 * deregisters them on every exit.
 */
using UnityEngine;

namespace GameGUI.Animations
{
	public class AnimatorSyncBehaviour : StateMachineBehaviour
	{
		private bool _skipOne;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);

			// Alternates per instance: entries 1, 2 and 3 register on the first and third only.
			if (_skipOne)
			{
				_skipOne = false;
			}
			else
			{
				AnimatorSync.register(animator, stateInfo);
				_skipOne = true;
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);

			AnimatorSync.deregister(animator, stateInfo);
		}
	}
}
