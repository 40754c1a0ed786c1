/*
 * AnimatorBehaviour variant that routes through the nearest AnimatorController. On entry it finds
 * the controller, makes it the message target and, for an Add action with a group name, registers
 * the animator in that group. When the parameter fires, a state without a group sets it on the
 * controller. A Remove action passes it to the controller as its group's closing value.
 */
using UnityEngine;

namespace GameGUI.Animations
{
	public class AnimatorControllerBehaviour : AnimatorBehaviour
	{
		enum GroupAction
		{
			Add,
			Remove,
		}

		[Header("Controlling animation group")]
		[SerializeField] string _groupName;
		[SerializeField] GroupAction _groupAction;
		[SerializeField] int _startDiff;

		bool isGroup
		{
			get { return !string.IsNullOrEmpty(_groupName); }
		}

		AnimatorController _animatorController;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// The search starts at the parent (GetComponentInParent includes that object itself),
			// so the animator needs a parent transform. The animator's own object is tried only as
			// a fallback.
			_animatorController = animator.transform.parent.GetComponentInParent<AnimatorController>();

			if (_animatorController == null) _animatorController = animator.GetComponent<AnimatorController>();
			// Only sendOnce still uses _sender here, because fireOnce is overridden, so messages
			// go to the controller's object.
			if (_animatorController != null) _sender = _animatorController.gameObject;

			if (_animatorController != null && _groupAction == GroupAction.Add && isGroup)
			{
				// Zero or a negative value falls back to the shared startNextAfterMs setting.
				var startDiff = _startDiff <= 0 ? GUIConstant.settings.animation.startNextAfterMs : _startDiff;
				_animatorController.registerGroupMember(_groupName, animator, startDiff);
			}

			base.OnStateEnter(animator, stateInfo, layerIndex);
		}

		protected override void fireOnce()
		{
			if (_fired) return;
			if (_animatorController != null)
			{
	            if (!isGroup)
	            {
	                _animatorController.setParameter(serializedParameter());
	            }
	            else if (_groupAction == GroupAction.Remove)
	            {
	                _animatorController.deregisterGroupMember(_groupName, serializedParameter());
	            }
			}

			// Set even without a controller, or for an Add action with a group name, where nothing
			// is sent.
			_fired = true;
		}
	}
}
