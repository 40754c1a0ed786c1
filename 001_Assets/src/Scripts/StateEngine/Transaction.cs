/*
 * Animator state behaviour that slides a RectTransform from its anchoredPosition at state entry
 * toward TransactionAnimatorHelper.newPosition, following the helper's transactionAmount. On exit
 * it snaps to the end position. Without a helper, the end position equals the start and updates do
 * nothing.
 */
using UnityEngine;

public class Transaction : StateMachineBehaviour
{
	private RectTransform _rectTransform;
	private Vector3 _startPosition;
	private Vector3 _endPosition;
	private TransactionAnimatorHelper _transactionHelper;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_rectTransform = animator.GetComponent<RectTransform>();
		_startPosition = _rectTransform.anchoredPosition;

		_transactionHelper = animator.GetComponent<TransactionAnimatorHelper>();
		if (_transactionHelper != null)
		{
			_endPosition = _transactionHelper.newPosition;
		}
		else
		{
			_endPosition = _startPosition;
		}
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (_transactionHelper == null)
			return;
		// Vector3.Lerp clamps the amount to [0, 1], so 0.5 puts the transform halfway.
		_rectTransform.anchoredPosition = Vector3.Lerp(_startPosition, _endPosition, _transactionHelper.transactionAmount);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_rectTransform.anchoredPosition = _endPosition;
	}
}
