/*
 * Cross-fades a hero portrait's level text against its lock icon. On entry the "locked" bool sets
 * the level text fully hidden or shown. On each update the text's alpha is kept at one minus the
 * lock's alpha, and on exit the text is made fully visible.
 */
using UnityEngine;
using GameGUI.Widgets;
using Platform;

public class ShowLevelBehaviour : StateMachineBehaviour
{
	CanvasGroup _levelTextGroup;
	CanvasGroup _lockGroup;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		var isLocked = animator.GetBool("locked");
		// The level text is looked up by name under the enclosing HeroPortrait, but the lock is
		// looked up under the animator's own object.
		_levelTextGroup = animator.GetComponentInParent<GameGUI.HeroPortrait>().gameObject.findChildRecursive<CanvasGroup>("LevelText");
		_levelTextGroup.alpha = isLocked ? 0f : 1f;
		_lockGroup = animator.gameObject.findChildRecursive<CanvasGroup>("Lock");
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);
		// Example: a lock alpha of 0.3 gives the level text 0.7.
		_levelTextGroup.alpha = 1 - _lockGroup.alpha;
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);

        if(_levelTextGroup != null)
            _levelTextGroup.alpha = 1;
	}
}
