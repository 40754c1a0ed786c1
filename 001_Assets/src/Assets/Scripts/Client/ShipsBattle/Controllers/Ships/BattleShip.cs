/*
 * Drives one battle ship: setInitState places it, setDestination routes it over the NavMesh, and
 * setBattleEnd finishes it as winner or loser. Each LateUpdate sets the agent's speed from the
 * remaining distance, turns the ship toward lookTarget as it closes in, and hands the resulting
 * yaw and position to Buoyancy. Update starts or stops the battle particle effect from the
 * in-battle flag and watches the loss animation. Listeners learn of arrival through onShipStopped
 * and of removal through onDestroyed. Awake hides the object once its required components are
 * found, so it stays hidden until something activates it.
 */
using UnityEngine;
using UnityEngine.AI;
using System;
using GameGraphics;

[RequireComponent(typeof(NavMeshAgent))]
public class BattleShip: MonoBehaviour
{
	public event Action<BattleShip> onDestroyed;
	public event Action<BattleShip> onShipStopped;

	public ParticleSystem battleEffect;
	public float stopDistance = 20;

	[HideInInspector]
	public string shipID;
	[HideInInspector]
	public Vector3 lookTarget;
	[HideInInspector]
	public bool isAttacker;

	private NavMeshAgent _agent
	{
		get{
			if (__agent == null) {
				__agent = GetComponent<NavMeshAgent> ();
			}
			return __agent;}
	}
	private NavMeshAgent __agent;

	/// <summary>
	/// Stopping lowers the sails and moving raises them, when a ShipSailsController is present.
	/// </summary>
	public bool shipStopped
	{ 
		get{ 
			return _shipStopped;
		}
		set{
			_shipStopped = value;
			if (value) {
				if ((bool)_sailsController) {
					_sailsController.IsSailsRaised = false;
				}
			} else {
				if ((bool)_sailsController) {
					_sailsController.IsSailsRaised = true;
				}
			}
		}
	}

	private bool _inCloseRange;
	private bool _isDestroing;
	private bool _inBattleNow;
	private bool _isBattleEnd;
	private bool _shipStopped;
	private const float sailTime = 3;

	private PlaneOcean _ocean;
	private Buoyancy _buoyancy;
	private ShipSailsController _sailsController;
	private Animation _animation;
	private Vector3 _destination;
	private MeshRenderer[] _renderers;
	private SkinnedMeshRenderer[] _skinnedrenderers;

	private MeshRenderer[] renderers
	{
		get{ 
			if (_renderers == null) {
				_renderers =gameObject.GetComponentsInChildren<MeshRenderer> ();
			}
			return _renderers;
			}
	}
	private SkinnedMeshRenderer[] skinnedrenderers
	{
		get{ 
			if (_skinnedrenderers == null) {
				_skinnedrenderers =gameObject.GetComponentsInChildren<SkinnedMeshRenderer> ();
			}
			 return _skinnedrenderers;
			}
	}

	private void Awake()
	{
		_ocean = FindObjectOfType<PlaneOcean>();
		_buoyancy = GetComponent<Buoyancy> ();
		_sailsController = GetComponent<ShipSailsController> ();
		_animation = GetComponent<Animation> ();
		if (!_ocean || !_agent || !_buoyancy || !battleEffect) {
			return;
		}
		shipStopped = true;
		gameObject.SetActive (false);
	}

	private void Update()
	{
		if (_inCloseRange) {
			RotateTowards (lookTarget);
		}
		// onDestroyed is raised once the loser's animation is no longer playing.
		if (_isDestroing && !_animation.isPlaying) {
			destroyComplete ();
		}
		if (_inBattleNow) {
			if (battleEffect.isStopped) {
				battleEffect.Play ();
			}
		} else {
			if (battleEffect.isPlaying) {
				battleEffect.Stop ();
			}
		}
	}

	/// <summary>
	/// Places the ship at once, aligns Buoyancy with the new pose so it doesn't pull the ship back,
	/// and marks it stopped and in battle.
	/// </summary>
	public void setInitState(Vector3 position, Vector3 lookRotation)
	{
		_destination = position;
		transform.position = position;
		transform.rotation = Quaternion.LookRotation (lookRotation);
		_buoyancy.TargetYaw = transform.eulerAngles.y;
		_buoyancy.TargetOceanPos = new Vector2 (position.x, position.z);
		_inBattleNow = true;
		shipStopped = true;
	}

	private void RotateTowards(Vector3 target)
	{
		// The slerp factor is half the frame time, so at 60 fps the ship covers about 0.8% of the
		// remaining angle per frame and settles slowly.
		Vector3 direction = (target - transform.position).normalized;
		Quaternion rotation = Quaternion.LookRotation (direction);
		transform.rotation = Quaternion.Slerp (transform.rotation, rotation, Time.deltaTime*0.5f);
	}

	private void LateUpdate()
	{
		// pathPending is checked so the distance is read only after the agent has computed its
		// path.
		if (shipStopped || _isDestroing || _agent.pathPending) {
			return;
		}
		float distance = Vector3.Distance (transform.position, _agent.destination);
		// Speed falls with distance: 20 at 60 units, 4 at 12 units.
		_agent.speed = distance/3;
		if (distance < stopDistance) {
			_inCloseRange = true;
			_agent.updateRotation = false;
			// Inside stopDistance the speed is pulled toward at least 3, harder the closer the
			// ship is; with stopDistance 20 and distance 6, speed 2 is lerped toward 3 by 0.7,
			// giving 2.7.
			_agent.speed = Mathf.Lerp( _agent.speed, Mathf.Max (_agent.speed, 3), 1 -distance / stopDistance );
			// Under a tenth of stopDistance (2 units at 20) the ship stops, and the early return
			// above then prevents a second onShipStopped for the same destination.
			if (distance < stopDistance*0.1f) {
				shipStopped = true;				
				if (onShipStopped != null) {
					onShipStopped (this);
				}
			}
		}
		// The battle effect starts within a quarter of stopDistance, but not after setBattleEnd
		// until setDestination clears the end flag.
		if (distance < stopDistance * 0.25f && !_isBattleEnd) {
			_inBattleNow = true;
		}
		_buoyancy.TargetYaw = transform.eulerAngles.y;
		_buoyancy.TargetOceanPos = new Vector2 (transform.position.x, transform.position.z);
	}

	public void setDestination(Vector3 destination)
	{
		shipStopped = false;
		_isBattleEnd = false;
		_agent.updateRotation = true;
		NavMeshHit navHit;
		// The requested point is snapped to a NavMesh position within 10 units before the agent is
		// routed there.
		NavMesh.SamplePosition (destination, out navHit, 10, NavMesh.AllAreas);
		_destination = navHit.position;
		_agent.SetDestination(_destination);
	}

	/// <summary>
	/// Ends the battle effect; a loser loses navigation and floating, then either plays its
	/// animation or reports destruction at once.
	/// </summary>
	public void setBattleEnd(bool isWinner, bool animate)
	{
		_isBattleEnd = true;
		_inBattleNow = false;
		if (isWinner) {
			setAsWinner (animate);
		} else {
			setAsLooser (animate);
		}
	}

	private void setAsWinner(bool animate)
	{
	}

	private void setAsLooser(bool animate)
	{
		_agent.enabled = false;
		_buoyancy.enabled = false;
		_isDestroing = true;
		if (animate) {
			_animation.Play ();
		} else {
			destroyComplete ();
		}
	}

	private void destroyComplete()
	{
		if (onDestroyed != null) {
			onDestroyed (this);
		}
	}

	/// <summary>
	/// Offline ships get the SATURATE shader keyword on every child mesh and skinned renderer.
	/// Reading .material gives each renderer its own material instance, so the shared asset is
	/// untouched.
	/// </summary>
	public void setOnline(bool isOnline)
	{
		for (int i = 0; i < renderers.Length; i++) 
		{
			if (isOnline) {
				renderers [i].material.DisableKeyword ("SATURATE");
			} else {
				renderers [i].material.EnableKeyword ("SATURATE");
			}
		}
		for (int i = 0; i < skinnedrenderers.Length; i++) 
		{
			if (isOnline) {
				skinnedrenderers [i].material.DisableKeyword ("SATURATE");
			} else {
				skinnedrenderers [i].material.EnableKeyword ("SATURATE");
			}
		}
	}

	private void OnDrawGizmos()
	{
	}
}
