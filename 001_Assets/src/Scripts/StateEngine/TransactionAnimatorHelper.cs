/*
 * Target position and progress that Transaction reads on each update.
 */
using UnityEngine;

public class TransactionAnimatorHelper : MonoBehaviour
{
	public float transactionAmount;
	public Vector3 newPosition;
}
