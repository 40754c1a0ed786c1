/*
 * Base behaviour that, once per state visit, hands an inspector-configured animator parameter to
 * _sender.broadcast and sends an optional Unity message. Each happens when normalized time first
 * reaches its threshold. Exit performs whatever has not happened yet and then resets both flags,
 * so every visit fires each exactly once. Subclasses override fireOnce to change where the
 * parameter goes, or replace _sender to change the message target.
 */
using UnityEngine;
using System;

namespace GameGUI.Animations
{
	public class AnimatorBehaviour : StateMachineBehaviour
	{
		/// <summary>
		/// Type and value fields describe the parameter built by serializedParameter; only the
		/// value field matching the type is used.
		/// </summary>
		[SerializeField] AnimatorControllerParameterType _parameterType;
		[SerializeField] string _parameterName;
		[SerializeField] bool _bool;
		[SerializeField] int _int;
		[SerializeField] float _float;
		/// <summary>
		/// Fraction of the state's normalized time at which the parameter fires; 0 fires on the
		/// first update.
		/// </summary>
		[SerializeField, Range(0f, 1f)] float _triggerAt;
		[SerializeField] string _messageName;
		[SerializeField, Range(0f, 1f)] float _triggerMessageAt;

		protected GameObject _sender;
		/// <summary>
		/// Protected so that overrides of fireOnce keep the same once-per-visit guard.
		/// </summary>
		protected bool _fired;
		bool _sent;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			_sender = animator.gameObject;
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);

			if (stateInfo.normalizedTime >= _triggerAt) fireOnce();
			if (stateInfo.normalizedTime >= _triggerMessageAt) sendOnce();
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			fireOnce();
			sendOnce();
			// Cleared after the catch-up calls so that the next entry into this state fires again.
			_fired = _sent = false;
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

		protected virtual void fireOnce()
		{
			if (_fired) return;

			_sender.broadcast(serializedParameter());
			_fired = true;
		}

		void sendOnce()
		{
			if (_sent) return;

			if (!string.IsNullOrEmpty(_messageName)) _sender.SendMessage(_messageName);
			// Marked sent even without a message name, so an empty name simply skips the message.
			_sent = true;
		}

		protected AnimatorParameter serializedParameter()
		{
			// No parameter name means nothing to set, and callers receive null.
			if (string.IsNullOrEmpty(_parameterName)) return null;

			var result = new AnimatorParameter {name = _parameterName, type = _parameterType};
			// Trigger has no case, so a trigger parameter carries a null value.
			switch (_parameterType)
			{
			case AnimatorControllerParameterType.Float:
				result.value = _float;
				break;
			case AnimatorControllerParameterType.Int:
				result.value = _int;
				break;
			case AnimatorControllerParameterType.Bool:
				result.value = _bool;
				break;
			}

			return result;
		}
	}
}
