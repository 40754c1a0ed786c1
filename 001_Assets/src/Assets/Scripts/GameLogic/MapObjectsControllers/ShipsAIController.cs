/*
 * Keeps wandering AI ships inside square bands centred on the origin. Ships reported by the pools
 * join the first band with spare capacity. Each time a ship finishes a path, a coroutine picks a
 * random reachable point in its band, inside the region border, and sends the ship there. A
 * removed ship is destroyed at once if it is inactive. Otherwise it sails to the nearest pool home
 * point and is destroyed when it arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipsAIController: MonoBehaviour
{
	public float minRadius = 100;
	public float[] radius = new float[0];
	public int[] shipsCountInRadius = new int[0];	
	public ObjectsPool[] pools;
	public Transform border;
	public Transform removedShips;

	/// <summary>
	/// Built lazily from every pool's points on first use, so later changes to the pools are not
	/// seen.
	/// </summary>
	private List<Transform> _homePoints
	{
		get{ 
			if (__homePoints == null) 
			{
				__homePoints = new List<Transform>();
				for (int i = 0; i < pools.Length; i++) {
					__homePoints.AddRange (pools [i].points);
				}
			}
			return __homePoints;}
	}

	private List<Transform> __homePoints;

	/// <summary>
	/// Maps a band index to the ships in it; Awake creates one list per entry of radius.
	/// </summary>
	private Dictionary<int,List<ShipAI>> _ships = new Dictionary<int, List<ShipAI>>();
	private float _regionBorderSize;

	private void Awake()
	{
		for (int  i= 0; i < radius.Length; i++) 
		{
			_ships.Add (i, new List<ShipAI> ());
		}
		// The border's x scale is read as the side of a square region centred on the origin and
		// halved into a half-width; with no border the half-width is 250.
		_regionBorderSize = border != null ? border.lossyScale.x : 500;
		_regionBorderSize /= 2;

		for (int i = 0; i < pools.Length; i++) {
			pools [i].onObjectAdded += shipAdded;
			pools [i].onObjectRemoved += shipRemoved;
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < pools.Length; i++) {
			ObjectsPool pool = pools [i];
			if (pool != null) {
				pool.onObjectAdded -= shipAdded;
				pool.onObjectRemoved -= shipRemoved;
			}
		}
	}

	private void shipAdded(SceneObject shipObject)
	{
		ShipAI shipAI = shipObject.GetComponent <ShipAI> ();
		if (!shipAI.gameObject.activeSelf) {
			return;
		}
		
		// A ship that finds every band full joins none, so its later path-complete events find no
		// band and leave it idle.
		for (int i = 0; i < radius.Length; i++) 
		{
			if (_ships [i].Count < shipsCountInRadius [i])
			{
				_ships [i].Add (shipAI);
				break;
			}
		}
		shipAI.onPathComplete += moveShipToNewPoint;
	}

	private void shipRemoved(SceneObject shipObject)
	{
		ShipAI shipAI = shipObject.GetComponent <ShipAI>();
		shipAI.onPathComplete -= moveShipToNewPoint;
		for (int i = 0; i < radius.Length; i++) 
		{
			_ships [i].Remove (shipAI);
		}
		// An active ship is reparented and sent home with a destroy handler attached, so it
		// vanishes only after reaching the home point.
		if (shipAI.gameObject.activeSelf) {
			shipAI.transform.SetParent (removedShips);
			shipAI.shipMovement.transform.SetParent (removedShips);
			shipAI.onPathComplete += destroyShip;
			goHome (shipAI);
		} else {
			destroyShip (shipAI);
		}
	}

	private void moveShipToNewPoint(ShipAI ship)
	{
		StartCoroutine (findPosition (ship, ship.moveToPosition));
	}

	private IEnumerator findPosition(ShipAI ship, Action<Vector3> onComplete)
	{
		while (!ship.navMeshAgent.isOnNavMesh) {
			yield return null;
		}
		float radiusFrom = 0;
		float radiusTo = 0;
		int radiusId = getShipRadius (ship);
		if (radiusId > -1) 
		{
			// Band 0 spans minRadius to radius[0]; band i spans radius[i-1] to radius[i].
			radiusFrom = radiusId > 0 ? radius [radiusId - 1] : minRadius;
			radiusTo = radius [radiusId];
		}
		else
		{
			yield break;
		}
		// Retries each frame until a point lies inside the region and is reachable, or until the
		// controller is deactivated.
		while (gameObject.activeSelf) {
			Vector3 position = getPosition (radiusFrom, radiusTo);
			if (isDotInSquad (position, _regionBorderSize) && ship.isReachable(position)) {				
				onComplete.Invoke (position);
				break;
			}
			yield return null;
		}
	}

	public void goHome(ShipAI ship)
	{
		float distance = 0;
		Transform point = null;
		for (int i = 0; i < _homePoints.Count; i++) 
		{
			float shipDistance = Vector3.Distance (ship.transform.position, _homePoints[i].position);
			if (point == null) {
				distance = shipDistance;
				point = _homePoints [i];
			} else if (shipDistance < distance) {
				distance = shipDistance;
				point = _homePoints [i];
			}
		}
		ship.shipLinearSpeed = 1;
		ship.moveToPosition (point.position);
	}

	private void destroyShip(ShipAI ship)
	{
		ship.onPathComplete -= destroyShip;
		Destroy (ship.shipMovement.gameObject);
		Destroy (ship.gameObject);
	}

	private int getShipRadius(ShipAI ship)
	{
		int id = -1;
		for (int i = 0; i < radius.Length; i++) 
		{
			if (_ships [i].Contains (ship)) 
			{
				id = i;
				break;
			}
		}
		return id;
	}

	private Vector3 getPosition(float radiusFrom, float radiusTo)
	{
		bool isInSquad = false;	
		// Both values are halved into square half-widths. For band 200–400, x and z are drawn from
		// [-200, 200], and a point is rejected while both |x| and |z| are at most 100.
		radiusFrom /= 2;
		radiusTo /= 2;
		Vector3 point = Vector3.zero;
		while (!isInSquad) {
			point = new Vector3 (
				Mathf.Lerp (-1 * radiusTo, radiusTo, UnityEngine.Random.value),
				0,
				Mathf.Lerp (-1 * radiusTo, radiusTo, UnityEngine.Random.value));
			isInSquad = !isDotInSquad (point, radiusFrom);
		}
		return point;
	}

	/// <summary>
	/// True when the point lies in the axis-aligned square of the given half-width centred on the
	/// origin; y is ignored.
	/// </summary>
	private bool isDotInSquad(Vector3 dotPosition, float squadSideSize)
	{
		return Mathf.Abs (dotPosition.x) <= squadSideSize &&
			Mathf.Abs (dotPosition.z) <= squadSideSize;
	}
}
