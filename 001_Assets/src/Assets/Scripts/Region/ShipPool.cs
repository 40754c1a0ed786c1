/*
 * Spawns, restores and removes ships placed on the child points of a region pool. A new ship is
 * put at a saved position, at a point reserved for completed PvP ships, or at a random spot
 * snapped to the NavMesh. A disabled PvP ship of the same type is reused instead when one exists.
 * Removing an active ship sends it to the nearest normal point and destroys it on arrival.
 */
using Common;
using Data;
using Game;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class DailyShipBattleData : PoolObjectData
{
    /// <summary>
    /// Position is x, y and z, with w holding the y rotation in degrees.
    /// </summary>
    public Position4D position;
    public Position3D lastDestination;

    public DailyShipBattleData(PoolObjectData data)
    {
        if(data != null)
            parentName = data.parentName;
    }

    public DailyShipBattleData() { }
}

public class ShipPool : ObjectsPool
{
    public string shipName;
    public Transform regionPlane;

    private LazyInjection<IShipFactory> _shipFactory = new LazyInjection<IShipFactory>();

	private static int shipPriority = 0;

    private List<Transform> _disabledPoints;
    /// <summary>
    /// Built lazily from the children of the first point whose name contains "disable". The search
    /// continues, so if several points match, the last one wins. If none matches, the value stays
    /// null and the search runs again on the next access.
    /// </summary>
    private List<Transform> disabledPoints
    {
        get
        {
            if(_disabledPoints == null)
            {
                var childPoints = points;
                for(var i=0; i < points.Count; ++i)
                {
                    if(childPoints[i].name.Contains("disable"))
                    {
                        _disabledPoints = new List<Transform>();
                        for (var c = 0; c < childPoints[i].childCount; ++c)
                        {
                            _disabledPoints.Add(childPoints[i].GetChild(c));
                        }
                    }
                }
            }

            return _disabledPoints;
        }
    }

    public override SceneObject addSceneObject(string objectName, PoolObjectData data)
    {
        var pvpShip = PvPShipWrapper.getPvPShip(objectName);
        // now try to reuse the disabled ship
        for (var i = 0; i < points.Count; ++i)
        {
            var shipAgent = points[i].GetComponentInChildren<ShipAgent>();
            // A disabled agent can be taken over only if its name still equals the PvP template's
            // ship type. Once renamed to the new object name, it can no longer be reused this way.
            if (shipAgent != null && pvpShip != null && pvpShip.template != null && !shipAgent.shipEnabled && shipAgent.name == pvpShip.template.ship_type)
            {
                shipAgent.name = objectName;
                shipAgent.shipEnabled = true;
                return shipAgent.GetComponent<SceneObject>();
            }
        }

        return base.addSceneObject(objectName, data);
    }

    protected override SceneObject innerAddSceneObject(string objectName, PoolObjectData data)
    {
        var pvpShip = PvPShipWrapper.getPvPShip(objectName);
        
        SceneObject shipPoint = base.innerAddSceneObject(objectName, data);
		// The prefab is the pool's default shipName for non-PvP objects, the template ship type
		// for an active PvP ship, and the object name itself for other PvP states.
		string shipPrefabName = shipName;
        if (pvpShip != null) {
            if (pvpShip.state == PvPShipWrapper.State.Active) {
                shipPrefabName = pvpShip.template.ship_type;
            } else {
                shipPrefabName = objectName;
            }
        }
        GameObject objectInstance = _shipFactory.instance.createShip(shipPoint.gameObject, shipPrefabName);
        if (pvpShip != null && pvpShip.state == PvPShipWrapper.State.Complete)
        {
            // A completed PvP ship is placed at the reserved point whose name equals its pool
            // point's name. Any saved data is ignored, and no destination is set.
            var position = disabledPoints.Find(point => { return (point.name == shipPoint.transform.parent.name); });
            data = new DailyShipBattleData(data)
            {
                position = new Position4D(position.position, position.eulerAngles.y),
                lastDestination = new Position3D(0, 0, 0)
            };
        }

        else if (data == null || data.GetType() != typeof(DailyShipBattleData))
        {
            // Without saved ship data, up to 30 random points within half the region plane's x
            // scale in each direction are tried. A plane scale of 200 gives -100 to 100. The first
            // point with NavMesh within 10 units is snapped onto it. If all 30 tries fail, the
            // last random point is used unsnapped.
            var shipSize = regionPlane.localScale.x / 2.0f;
            Vector3 result = Vector3.zero;

            for (var regAttempts = 0; regAttempts < 30; regAttempts++)
            {
                result = new Vector3(UnityEngine.Random.Range(-1.0f*shipSize, shipSize), 0, UnityEngine.Random.Range(-1.0f*shipSize, shipSize));

                NavMeshHit navHit;
                if (NavMesh.SamplePosition(result, out navHit, 10.0f, NavMesh.AllAreas))
                {
                    result = navHit.position;
                    break;
                }
            }

            data = new DailyShipBattleData(data) 
            { 
                position = new Position4D(result, 0),
                lastDestination = new Position3D()
            };
        }

        if (shipPoint != null)
        {
            var shipData = data as DailyShipBattleData;

            objectInstance.transform.position = shipData.position.toVector();
            // The NavMeshAgent is warped rather than moved, so it jumps to the new spot without
            // pathing there. The buoyancy target is set to the same spot so the ship does not
            // drift back.
            shipPoint.GetComponent<NavMeshAgent>().Warp(objectInstance.transform.position);
            shipPoint.GetComponent<ShipAgent>().Buoyancy.TargetOceanPos = objectInstance.transform.position;

            var eulerAngle = shipPoint.transform.eulerAngles;
            eulerAngle.y = shipData.position.w;
            shipPoint.GetComponent<ShipAgent>().Buoyancy.transform.eulerAngles = eulerAngle;
            shipPoint.transform.eulerAngles = eulerAngle;
            objectInstance.transform.eulerAngles = eulerAngle;

            if (pvpShip == null || pvpShip.state != PvPShipWrapper.State.Complete)
            {
                var agent = shipPoint.GetComponent<ShipAgent>();
                var last = shipData.lastDestination.toVector();
                // A zero vector counts as "no destination", so a saved destination of exactly the
                // origin is not resumed.
                if (last != new Vector3())
                {
                    agent.setDestination(last);
                }
            }

            else
            {
                var controller = objectInstance.GetComponent<ShipSailsController>();
                controller.IsSailsRaised = false;
            }

            // Only non-PvP ships and active PvP ships end up enabled. Other PvP states stay
            // disabled and can be reused by addSceneObject.
            shipPoint.GetComponent<ShipAgent>().shipEnabled = pvpShip == null || pvpShip.state == PvPShipWrapper.State.Active;
        }
        return shipPoint;
    }

    public override void removeFromPool(string objectName)
    {
        for (var i = 0; i < points.Count; ++i)
        {
            var child = points[i].Find(objectName);
            if (child != null)
            {
                var agent = child.GetComponent<ShipAgent>();
                // An inactive ship is destroyed at once, since it cannot sail home.
                if(!child.gameObject.activeInHierarchy)
                {
                    homeReached(agent);
                    return;
                }

                goHome(agent);
                var parentPoint = agent.transform.parent;
                // All children of the ship's point are detached, the ship included. This frees the
                // point for getFreePoints straight away while the ship sails home.
                for (var c = parentPoint.transform.childCount - 1; c >= 0; --c)
                {
                    parentPoint.transform.GetChild(c).SetParent(null);
                }
                agent.onDestinationReached += homeReached;
            }
        }
    }

    private void homeReached(ShipAgent shipAgent)
    {
        // Unsubscribing first stops the handler running again. The buoyancy object is destroyed
        // separately from the ship.
        shipAgent.onDestinationReached -= homeReached;
        Destroy(shipAgent.Buoyancy.gameObject);
        Destroy(shipAgent.gameObject);
    }

    private void updateShipsMoving(object dummy = null)
    {
        for (var i = 0; i < points.Count; ++i)
        {
            if (points[i] == null)
                continue;
        }
    }

    /// <summary>
    /// Picks the nearest point by straight-line distance, skipping points whose names contain
    /// "disable".
    /// </summary>
    public void goHome(ShipAgent ship)
    {
        var min = float.PositiveInfinity;
        Transform nearest = null;
        for(var i=0; i < points.Count; ++i)
        {
            if (points[i].name.Contains("disable"))
            {
                continue;
            }
            var d = Vector3.Distance(ship.transform.position, points[i].position);
            if (d < min)
            {
                min = d;
                nearest = points[i];
            }
        }
        ship.setDestination(nearest.position);
    }
}
