/*
 * Plays the GUI sound named by SoundName through AudioHelper each time the state is entered.
 */
using UnityEngine;

namespace GameGUI.Animations
{
	public class PlaySoundBehavior : StateMachineBehaviour
	{
		public string SoundName;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);

			AudioHelper.playGUISounds(SoundName);
		}
	}
}
