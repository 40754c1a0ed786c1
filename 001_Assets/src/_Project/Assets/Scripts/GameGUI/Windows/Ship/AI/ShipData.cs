/*
 * Per-model values that ShipFactory copies onto the controlling NavMeshAgent.
 */
using UnityEngine;

public class ShipData : MonoBehaviour 
{
	public float maxLinearSpeed = 10f;
	public float maxAngularSpeed = 100f;
	public float navMeshAgentRadius = 5f;
}
