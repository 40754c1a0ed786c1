/*
 * Controls a shake on the required CameraShaker component. It is disabled in Awake and enabled
 * only when a shake starts. startShakeInner starts the shake through CameraShaker.Instance with
 * magnitude, roughness and fade-in, then sets both influences. startShakeRandom scales each
 * influence axis at random first. stopShake fades the shake out and marks it for deletion once
 * inactive. With updateParameters set, Update copies the inspector values to the running shake
 * every frame.
 */
using EZCameraShake;

using UnityEngine;

[RequireComponent(typeof(CameraShaker))]
public class BattleCameraShaker : MonoBehaviour
{
	[SerializeField] private bool shakeOnStart;

	[SerializeField] private bool updateParameters;

	[SerializeField] private float magnitude;
	[SerializeField] private float roughness;

	[SerializeField] private Vector3 positionInfluence;
	[SerializeField] private Vector3 rotationInfluence;

	[SerializeField] private float fadeInTime;
	[SerializeField] private float fadeOutTime;

	private CameraShakeInstance _shaker;


	private void Awake()
	{
		GetComponent<CameraShaker>().enabled = false;
	}

	private void Start()
	{
		if(shakeOnStart)
		{
			startShake();
		}
	}

	private void Update()
	{
		if(updateParameters)
		{
			_shaker.Magnitude = magnitude;
			_shaker.Roughness = roughness;
			_shaker.PositionInfluence = positionInfluence;
			_shaker.RotationInfluence = rotationInfluence;
		}
	}

	[ContextMenu("startShake")]
	public void startShake()
	{
		startShakeInner(positionInfluence, rotationInfluence);
	}

	public void startShakeRandom()
	{
		Vector3 positionRandomized = new Vector3(randomizeAxis(positionInfluence.x), randomizeAxis(positionInfluence.y), randomizeAxis(positionInfluence.z));
		Vector3 rotationRandomized = new Vector3(randomizeAxis(rotationInfluence.x), randomizeAxis(rotationInfluence.y), randomizeAxis(rotationInfluence.z));

		startShakeInner(positionRandomized, rotationRandomized);
	}

	[ContextMenu("stopShake")]
	public void stopShake()
	{
		_shaker.DeleteOnInactive = true;
		_shaker.StartFadeOut(fadeOutTime);
	}

	private float randomizeAxis(float value)
	{
		// Example: 2 becomes a value between 1 and 3. A zero axis stays 0.
		return Random.Range(value * 0.5f, value * 1.5f);
	}

	private void startShakeInner(Vector3 positionInfluence, Vector3 rotationInfluence)
	{
		GetComponent<CameraShaker>().enabled = true;
		_shaker = CameraShaker.Instance.StartShake(magnitude, roughness, fadeInTime);
		_shaker.PositionInfluence = positionInfluence;
		_shaker.RotationInfluence = rotationInfluence;
	}
}
