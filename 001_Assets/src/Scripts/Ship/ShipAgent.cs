/*
 * Makes a ship wander over the ocean with a NavMeshAgent. Each LateUpdate checks how close the
 * agent is to its destination. Near it, the ship rolls once whether to pause; during a pause it
 * slows and lowers its sails. After the pause it raises the sails and picks a new random
 * destination, turned toward the ocean centre. Away from the destination it eases back to its
 * default speed. The agent's yaw and horizontal position are copied into Buoyancy every frame, so
 * the floating hull follows the agent. Setting shipStopped stops the agent and lowers the sails,
 * overriding all of this.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using GameGraphics;

[RequireComponent(typeof(NavMeshAgent))]
public class ShipAgent : MonoBehaviour
{
    public Buoyancy Buoyancy;
    public ShipSailsController SailController;
    public bool shipEnabled = true;
    // wanted random angle settings
    public float RandomAngle = 90;
    /// <summary>
    /// Distance range in world units for a new destination: x is the minimum and y the maximum.
    /// GenerateNewDestination also caps the maximum by the room left inside the shoremap bounds.
    /// </summary>
    public Vector2 RandomRadiusMinMax = new Vector2(50, 150);
    // wanted sea stop chance
    [Range(0, 1)]
    public float StopProbability = 0.5f;
    /// <summary>
    /// Pause length range in seconds, used when the stop roll succeeds.
    /// </summary>
    public Vector2 RandomStopDurationMinMax = new Vector2(1, 5);
    /// <summary>
    /// Radius around the destination inside which the slowdown and pause logic runs. Within 20% of
    /// it the ship counts as arrived.
    /// </summary>
    public float StopDistance = 20.0f;

    private NavMeshAgent __agent;
    private PlaneOcean _ocean;
    private Vector3 _destination;
    private float _stopDuration;
    private float _stopTimer;
    /// <summary>
    /// Makes the stop chance roll only once per approach. It is cleared only when a new destination
    /// is chosen.
    /// </summary>
    private bool _isDiceRolled;
    private bool _isStopped;
    private float _defaultSpeed;
    /// <summary>
    /// Guards onDestinationReached so it fires once per destination.
    /// </summary>
    private bool _isDestinationReached;
    private bool _shipStopped;

    public event Action<ShipAgent> onDestinationReached;

    /// <summary>
    /// Looks up the NavMeshAgent on first use and caches it; RequireComponent keeps one on the
    /// object.
    /// </summary>
    private NavMeshAgent _agent
    {
        get
        {
            if (__agent == null)
            {
                __agent = GetComponent<NavMeshAgent>();
            }
            return __agent;
        }
    }

    public bool shipStopped
    {
        get { return _shipStopped; }
        set
        {
            _shipStopped = value;
            if (value)
            {
                _agent.Stop();
                SailController.IsSailsRaised = false;
            }
            else
            {
                // On resume the sails go up only if no random pause is running and the ship is
                // enabled; otherwise LateUpdate raises them later.
                _agent.Resume();
                if (!_isStopped && shipEnabled)
                {
                    SailController.IsSailsRaised = true;
                }
            }
        }
    }

    public Vector3 currentDestination
    {
        get { return _destination; }
    }

    void Start()
    {
        _agent.autoRepath = false;
        _defaultSpeed = _agent.speed;
        _ocean = FindObjectOfType<PlaneOcean>();
        if (_ocean == null || _agent == null || Buoyancy == null)
        {
            enabled = false;
        }
        // A zero _destination means no destination was set before Start, so the sails start
        // lowered.
        SailController.IsSailsRaised = _destination != Vector3.zero && !shipStopped;
    }

    void LateUpdate()
    {
        if (!shipEnabled || shipStopped) return;

        float targetDistance = Vector3.Distance(transform.position, _agent.destination);
        if (targetDistance < StopDistance)
        {
            if (!_isDiceRolled)
            {
                // Random.value falls between 0 and 1. With StopProbability 0.5, about half of all
                // arrivals pause.
                _isStopped = UnityEngine.Random.value <= StopProbability;
                _isDiceRolled = true;
                if (_isStopped)
                {
                    _stopDuration = UnityEngine.Random.Range(RandomStopDurationMinMax.x, RandomStopDurationMinMax.y);
                    _stopTimer = 0;
                }
            }
            if (_isStopped)
            {
                if (SailController != null && SailController.IsSailsRaised)
                {
                    SailController.IsSailsRaised = false;
                }
                // Speed falls linearly as the ship closes in. With StopDistance 20 and the target
                // 15 units away, the lerp factor is 0.25, giving 75% of default speed; at 5 units
                // it gives 25%.
                _agent.speed = Mathf.Lerp(_defaultSpeed, 0, 1 - targetDistance / StopDistance);
            }
            // Arrival zone: with StopDistance 20, the ship counts as arrived within 4 units.
            if (targetDistance < StopDistance * 0.2f)
            {
                if (_isStopped)
                {
                    // The pause timer runs only inside the arrival zone, so the pause lasts
                    // _stopDuration seconds of being there.
                    _stopTimer += Time.deltaTime;
                    if (_stopTimer > _stopDuration)
                    {
                        _isStopped = false;
                    }
                }
                else
                {
                    if (SailController != null && !SailController.IsSailsRaised)
                    {
                        SailController.IsSailsRaised = true;
                    }
                    // The new destination is chosen only once the sails are fully raised, so the
                    // ship never sets off with sails still rising. Without a SailController it
                    // leaves at once.
                    if (SailController == null || SailController.IsSailsFullRaised)
                    {
                        setDestination(GenerateNewDestination());
                        _isDiceRolled = false;
                        _isDestinationReached = false;
                    }
                }
                // The event fires on the first arrival frame, even when a pause has just started;
                // the flag is reset only together with the new destination.
                if (!_isDestinationReached && onDestinationReached != null)
                {
                    onDestinationReached(this);
                    _isDestinationReached = true;
                }
            }
        }
        else
        {
            // Outside the stop radius, speed closes 10% of the gap to default each frame. This
            // waits until the sails are fully raised.
            if(SailController == null || SailController.IsSailsFullRaised)
                _agent.speed = Mathf.Lerp(_agent.speed, _defaultSpeed, .1f);
        }
        // Buoyancy moves the visible hull, so it must receive the agent's pose every frame the
        // ship is active.
        Buoyancy.TargetYaw = transform.eulerAngles.y;
        Buoyancy.TargetOceanPos = new Vector2(transform.position.x, transform.position.z);  

    }

    /// <summary>
    /// Picks a point ahead of the ship, turned by a random angle. distanceFactor is the distance
    /// from the ocean centre divided by the length of the shoremap extents, clamped to 0..1. The
    /// farther out the ship is, the larger the smallest allowed turn. For example, with RandomAngle
    /// 90 and factor 0.5 the angle lies in [22.5, 45]; at factor 1 it is exactly 45. Without an
    /// ocean the destination stays at the origin.
    /// </summary>
    public Vector3 GenerateNewDestination()
    {

        Vector3 curDirection = transform.forward;
        curDirection.y = 0;
        Vector3 newDestination = new Vector3();
        Vector3 direction = curDirection;

        if (_ocean != null)
        {
            Vector3 oceanCenter = _ocean.transform.position + _ocean.shoremapSettings.shoremapBounds.center;
            float oceanDistance = Vector3.Distance(oceanCenter, transform.position);

            float factDistance = oceanDistance;
            float distanceFactor = factDistance / _ocean.shoremapSettings.shoremapBounds.extents.magnitude;
            distanceFactor = Mathf.Clamp01(distanceFactor);
            float minAngle = RandomAngle * distanceFactor * 0.5f;
            float angle = UnityEngine.Random.Range(minAngle, RandomAngle * 0.5f);
            if (distanceFactor > 0)
            {
                Vector3 angularDirection =  oceanCenter -  transform.position;
                Vector3 leftDirection = Quaternion.Euler(0f, -angle, 0f) * curDirection;
                Vector3 rightDirection = Quaternion.Euler(0f, angle, 0f) * curDirection;
                float leftAngle = Vector3.Angle(angularDirection, leftDirection);
                float rightAngle = Vector3.Angle(angularDirection, rightDirection);
                // Of the two turns, the one that points closer to the ocean centre is used, which
                // keeps the ship drifting back inward.
                if (leftAngle < rightAngle)
                {
                    direction = leftDirection;
                }
                else
                {
                    direction = rightDirection;
                }
            }
            else
            {
                // Random.Range(-1, 1) on integers returns -1 or 0, and Mathf.Sign maps 0 to 1, so
                // the ship turns left or right with equal chance.
                angle *= Mathf.Sign(UnityEngine.Random.Range(-1, 1));
                direction = Quaternion.Euler(0f, angle, 0f) * curDirection;
            }
            // The maximum distance shrinks near the edge. With extents length 500 and the ship 400
            // from the centre, the cap is 100, so the range is [50, 100].
            float randomDistance = UnityEngine.Random.Range(RandomRadiusMinMax.x, Mathf.Min(RandomRadiusMinMax.y, _ocean.shoremapSettings.shoremapBounds.extents.magnitude - factDistance));
            newDestination = transform.position + direction * randomDistance;
        }
        _destination = newDestination;

        // The stored destination keeps its computed height; the returned point uses the ship's
        // current height for the agent.
        return new Vector3(newDestination.x, transform.position.y, newDestination.z);
    }

    /// <summary>
    /// Records the destination that currentDestination reports and sends it to the agent.
    /// </summary>
    public void setDestination(Vector3 destination)
    {
        _destination = destination;
        _agent.SetDestination(destination);
    }

    void OnDrawGizmosSelected()
    {
    }
}
