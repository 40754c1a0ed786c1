/*
 * Moves a ship by easing relative linear and angular speeds toward targets set through
 * setLinearSpeed and setAngularSpeed. Awake removes any Rigidbody, so FixedUpdate returns early
 * and Update moves and rotates the ship through its Buoyancy component. Update expects a Buoyancy
 * component on the same object.
 */
using UnityEngine;

public class ShipMovement : MonoBehaviour
{
	public float linearAccelerationForce = 100f;
	public float angularAccelerationForce = 10f;

	public float accelerationLinearMod = 1f;
	public float accelerationAngularMod = 1f;

	public float speedLinearRel { get; protected set; }
	public float speedAngularRel { get; protected set; }

	protected float _speedLinearRelTo;
	protected float _speedAngularRelTo;

	protected Rigidbody _rigidBody;

	protected GameGraphics.Buoyancy _buoyancy;

	protected virtual void Awake()
	{
		_rigidBody = GetComponent<Rigidbody>();
		if (_rigidBody != null)
		{
			// The Rigidbody is removed and the field cleared, so the physics path in FixedUpdate
			// is skipped.
			Destroy(_rigidBody);
			_rigidBody = null;
		}

		_buoyancy = GetComponent<GameGraphics.Buoyancy>();
	}

	protected virtual void Update()
	{
	    speedLinearRel = getSpeed(speedLinearRel, _speedLinearRelTo, accelerationLinearMod);

		_buoyancy.Move(speedLinearRel * linearAccelerationForce * Time.deltaTime);

		speedAngularRel = getSpeed(speedAngularRel, _speedAngularRelTo, accelerationAngularMod);
        
        // Rotation is negated, and it is 20% stronger when linear speed is below 0.1, so a slow
        // ship turns more sharply.
        _buoyancy.Rotate(speedLinearRel < 0.1f ? -speedAngularRel * 1.2f : -speedAngularRel);
	}

	protected virtual void FixedUpdate()
	{
		if (_rigidBody == null) 
		{
			return;
		}
		
		speedLinearRel = getSpeed(speedLinearRel, _speedLinearRelTo, accelerationLinearMod);

		_rigidBody.AddForce(_rigidBody.transform.forward * (speedLinearRel * linearAccelerationForce) * Time.fixedDeltaTime);

		speedAngularRel = getSpeed(speedAngularRel, _speedAngularRelTo, accelerationAngularMod);

        _rigidBody.AddTorque(new Vector3(0, speedLinearRel < 0.1f ? -speedAngularRel * 1.2f : -speedAngularRel, 0));
	}

	public void setLinearSpeed(float speedMod)
	{
		_speedLinearRelTo = speedMod;		
	}

	public void setAngularSpeed(float speedMod)
	{
		_speedAngularRelTo = speedMod;
	}

	public void stop()
	{
		// Only clears Rigidbody velocity; the target speeds keep their values.
		if (_rigidBody)
		{
			_rigidBody.velocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Moves current toward to by a fraction of mod times deltaTime. With current 0, to 1, mod 1
	/// and deltaTime 0.02, the result is 0.02. It snaps exactly to 0 or 1 once within 0.01 of them;
	/// other targets are only approached.
	/// </summary>
	protected float getSpeed(float current, float to, float mod)
	{
		current = Mathf.Lerp(current, to, mod * Time.deltaTime);

		if (to == 0 && current < 0.01f)
		{
			current = 0;
		}
		else if (to == 1 && current > 0.99f)
		{
			current = 1;
		}

		return current;
	}	
}
