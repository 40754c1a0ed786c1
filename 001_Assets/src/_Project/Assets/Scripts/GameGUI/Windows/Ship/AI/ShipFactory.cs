/*
 * Loads a ship model from resources and binds it to a control object. The model is placed under
 * the control object's parent at zero local position. The control's ShipAgent, ShipAI and
 * NavMeshAgent are pointed at the model's components or tuned from its ShipData. It returns null
 * for a null control and otherwise the loaded object, which may itself be null.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Game;

public class ShipFactory : IShipFactory
{	
	private const int MaxPriority = 100;
	
	private IResourcesObjectFactory _resourceObjectFactory;

	public ShipFactory(IResourcesObjectFactory resourceObjectFactory)
	{
		_resourceObjectFactory = resourceObjectFactory;
	}

	public GameObject createShip(GameObject shipControl, string shipName)
	{
		if (shipControl == null) return null;
		
		GameObject inst = _resourceObjectFactory.loadObject(ResourceType.Ship, shipName);

		if (inst != null)
		{
			inst.transform.SetParent(shipControl.transform.parent);
			inst.transform.localPosition = Vector3.zero;

			ShipAgent shipAgent = shipControl.GetComponent<ShipAgent>();
			NavMeshAgent navMeshAgent = shipControl.GetComponent<NavMeshAgent>();
			ShipData shipData = inst.GetComponent<ShipData>();

			if (shipAgent != null)
			{
				shipAgent.Buoyancy = inst.GetComponent<GameGraphics.Buoyancy>();
				shipAgent.Buoyancy.TargetOceanPos = (Vector2)inst.transform.position;
				shipAgent.SailController = inst.GetComponent<ShipSailsController>();
			}

			ShipAI shipAI = shipControl.GetComponent<ShipAI>();
			if (shipAI != null)
			{
				shipAI.updateShipMovement(inst.GetComponent<ShipMovement>());
			}

			if (navMeshAgent != null && shipData != null)
			{	
				// Only when both the agent and ShipData exist are the agent's speed, turn rate,
				// radius and avoidance priority set, and the agent warped.
				navMeshAgent.speed = shipData.maxLinearSpeed;
				navMeshAgent.angularSpeed = shipData.maxAngularSpeed;
				navMeshAgent.radius = shipData.navMeshAgentRadius;
				navMeshAgent.avoidancePriority = getFreePriority();
				// Warp puts the agent at the model's position directly, without pathing there.
				navMeshAgent.Warp(inst.transform.position);
			}
		}


		return inst;
	}

	/// <summary>
	/// Returns the lowest avoidance priority not yet used by any agent. Sorted priorities are
	/// compared with their index until one differs. For example, [0, 1, 3] returns 2 and [0, 1, 2]
	/// returns 3.
	/// </summary>
	int getFreePriority()
	{
		NavMeshAgent[] navMeshAgents = UnityEngine.Object.FindObjectsOfType<NavMeshAgent>();
		int[] priorities = Array.ConvertAll(navMeshAgents, agent => agent.avoidancePriority);

		Array.Sort(priorities);

		for (int i=0; i<MaxPriority; i++)
		{
			if (i>=priorities.Length || priorities[i] != i)
			{
				return i;
			}
		}
		// If every index below MaxPriority matches, it falls back to 0.
		return 0;
	}
}
