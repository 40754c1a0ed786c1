/*
 * Drives a portrait's stamina fill from the state's normalized time. Whether it runs down or fills
 * up is decided once on entry from the "Recovering" bool. On exit the fill snaps to its end value.
 * When recovering, the exit also notifies the portrait that stamina finished.
 */
using UnityEngine;
using GameGUI.Widgets;

namespace GameGUI.Animations
{
	public class Recovery : StateMachineBehaviour
	{
		HeroPortraitStamina _stamina;
		bool _recovering;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			_stamina = animator.GetComponent<HeroPortraitStamina>();
			// Read only on entry, so a change to "Recovering" while the state runs has no effect
			// until the next entry.
			_recovering = animator.GetBool("Recovering");
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);
			// Example: at a normalized time of 0.25 this gives 0.75 when recovering and 0.25
			// otherwise.
			_stamina.recovered = _recovering ? 1 - stateInfo.normalizedTime : stateInfo.normalizedTime; 
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);
			_stamina.recovered = _recovering ? 0 : 1;
			if (_recovering) _stamina.portrait.staminaFinished();
		}

		/// <summary>
		/// Repeats the plain exit logic for the overload that also receives the playable
		/// controller, so both exit paths end the same way.
		/// </summary>
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
		{
			base.OnStateExit(animator, stateInfo, layerIndex, controller);
			_stamina.recovered = _recovering ? 0 : 1;
			if (_recovering) _stamina.portrait.staminaFinished();
		}
	}
}
