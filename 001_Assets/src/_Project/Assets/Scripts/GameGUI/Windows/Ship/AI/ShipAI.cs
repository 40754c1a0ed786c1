/*
 * Drives a ship along a NavMeshAgent path by turning path progress into target speeds on
 * ShipMovement. It then moves this object to the ship's pose. moveToPosition assigns a path but
 * leaves the agent stopped, so the agent plans and LateUpdate steers. While no path remains,
 * onPathComplete fires every frame. updateShipMovement must run before any frame with a path.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class ShipAI : MonoBehaviour
{
	public NavMeshAgent navMeshAgent;
	[HideInInspector]
	public ShipMovement shipMovement { get; private set; }
	public float shipLinearSpeed = 0.3f;
	public float shipAngularSpeed = 0.3f;

	public event Action<ShipAI> onPathComplete;

	public void updateShipMovement(ShipMovement movement)
	{
		shipMovement = movement;
	}

	void LateUpdate()
	{		
		if (navMeshAgent.hasPath)
		{
			if (checkOnStopDistance(navMeshAgent.stoppingDistance))
			{
				navMeshAgent.ResetPath();
				
				shipMovement.setLinearSpeed(0);

				shipMovement.setAngularSpeed(0);
			}
			else
			{
				// The cross product's y is positive when the steering target lies to the right. A
				// target 90 degrees to the right gives y = 1, so the angular speed becomes
				// -shipAngularSpeed; ShipMovement negates it again when rotating.
				Vector3 crossDir = Vector3.Cross(transform.forward, (navMeshAgent.steeringTarget - transform.position).normalized);

				shipMovement.setLinearSpeed(shipLinearSpeed);		

				shipMovement.setAngularSpeed(crossDir.y * (-1 * shipAngularSpeed));
			}

			// Moves the agent's object to where the ship moved, so the next path step starts from
			// the real hull position.
			transform.position = shipMovement.transform.position;

			transform.rotation = shipMovement.transform.rotation;

			// Keeps the agent's transform at zero local offset and rotation.
			navMeshAgent.transform.localPosition = Vector3.zero;

			navMeshAgent.transform.localEulerAngles = Vector3.zero;
		}
		else if (onPathComplete != null)
		{
			onPathComplete(this);
		}
	}

	public bool isReachable(Vector3 position)
	{
		NavMeshPath navMeshPath = new NavMeshPath();
		navMeshAgent.CalculatePath(position, navMeshPath);

		return (navMeshPath.status == NavMeshPathStatus.PathComplete);
	}

	public void setPosition(Vector3 position)
	{
		if (shipMovement != null)
		{
			shipMovement.transform.position = position;
		}
		else
		{
			transform.position = position;
		}
	}

	public void setRotation(float eulerAngleY)
	{
		Vector3 eulerAngle = transform.eulerAngles;
		eulerAngle.y = eulerAngleY;

		transform.eulerAngles = eulerAngle;	
	}

	public void moveToPosition(Vector3 position)
	{
		navMeshAgent.ResetPath();

		NavMeshPath navMeshPath = new NavMeshPath();
		navMeshAgent.CalculatePath(position, navMeshPath);
		navMeshAgent.SetPath(navMeshPath);
		// Stopping the agent keeps it from moving on its own while its path stays available for
		// steering.
		navMeshAgent.isStopped = true;
	}

	public Vector3 getDestination()
	{
		return navMeshAgent.destination;
	}

	bool checkOnStopDistance(float stoppingDistance)
	{
		// Distance is measured in 3D to the agent's destination, so a height difference counts
		// toward the stopping check.
		return (Vector3.Distance(transform.position, navMeshAgent.destination) < stoppingDistance);
	}
}
