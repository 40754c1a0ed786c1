/*
 * Plays a one-off lightning flash. Enabling the component finds the scene's ImageEffects, makes
 * sure the main camera has a CameraShaker on it or a parent, and records the current bloom
 * threshold and intensity. It then calls Shoot, which enables the LIGHTNING shader keyword and
 * starts one camera shake. Each Update drives a global lightning color and the bloom values from
 * three curves until the longest curve ends. The component then disables itself, and OnDisable's
 * Reset restores the recorded bloom and turns the keyword off.
 */
using UnityEngine;
using EZCameraShake;
using GameGraphics.PostEffects;

public class Lightning : MonoBehaviour 
{
	public Color LightningColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	public float LightningBloomTreshold = 2.5f;
	public float LightningBloomIntensity = 2f;

	public AnimationCurve ColorCurve;
	public AnimationCurve BloomTresholdCurve;
	public AnimationCurve BloomIntensityCurve;

	[Range(0, 5)]
	public float ShakeMagnitude = 1f;
	[Range(0, 5)]
	public float ShakeRoughness = 1f;
	[Range(0.01f, 2.0f)]
	public float ShakeFadeIn = 1f;
	[Range(0.01f, 2.0f)]
	public float ShakeFadeOut = 1f;
	public Vector3 ShakePositionInfluence = Vector3.one * 0.15f;
	public Vector3 ShakeRotationInfluence = Vector3.one;

	#region internal vars
	private ImageEffects _imageEffects;
	private float _lightningTimer = 0f;
	private CameraShaker _shaker;
	private float _startBloomTreshold;
	private float _startBloomIntensity;
	#endregion

	/// reset data on object enable
	void OnEnable()
	{
		_imageEffects = FindObjectOfType<ImageEffects>();

		if (_imageEffects == null)
		{
			enabled = false;
			return;
		}

		_shaker = _imageEffects.MainCamera.GetComponentInParent<CameraShaker>();
		
		if (_shaker == null)
		{
			// No shaker was found, so a helper object takes the camera's local pose and the camera
			// is reparented under it. Unity keeps the world pose when reparenting, so the view
			// does not jump.
			var main = new GameObject("Camera Shake Helper");
			main.transform.parent = _imageEffects.MainCamera.transform.parent;
			main.transform.localPosition = _imageEffects.MainCamera.transform.localPosition;
			main.transform.localRotation = _imageEffects.MainCamera.transform.localRotation;
			_imageEffects.MainCamera.transform.parent = main.transform;
			_shaker = _imageEffects.MainCamera.gameObject.AddComponent<CameraShaker>();
		}

		// Captured before Shoot runs, so Reset and the Lerps below always return to the bloom the
		// scene had when the component was enabled.
		_startBloomTreshold = _imageEffects.bloom.treshold;
		_startBloomIntensity = _imageEffects.bloom.intensity;

		Shoot();
	}

	/// reset data on object disable
	void OnDisable()
	{
		Reset();
	}

	void OnDestroy()
	{
		Reset();
	}
	
	void Update () 
	{
		if (_imageEffects == null)
		{
			enabled = false;
			return;
		}

		var colorTime = GetCurveDuration(ColorCurve);
		var bloomTresholdTime = GetCurveDuration(BloomTresholdCurve);
		var bloomIntensityTime = GetCurveDuration(BloomIntensityCurve);
		// The flash lasts until the latest last key of the three curves. With last keys at 0.3,
		// 0.5 and 0.8 seconds it ends once the timer passes 0.8, and with all curves empty it ends
		// on the first frame.
		var lightningTime = Mathf.Max (colorTime, Mathf.Max (bloomTresholdTime, bloomIntensityTime));

		_lightningTimer += Time.deltaTime;

		if (_lightningTimer > lightningTime)
		{
			enabled = false;
			return;
		}

		var curveTime = ColorCurve.Evaluate (_lightningTimer);
		var currentColor = LightningColor;
		// Only the alpha follows ColorCurve; the RGB part stays LightningColor's.
		currentColor.a = curveTime;
		Shader.SetGlobalColor(ShaderCachedProperties._LightningColor, currentColor);

		var settings = _imageEffects.bloom;
		
		curveTime = BloomTresholdCurve.Evaluate (_lightningTimer);
		// A curve value of 0 keeps the recorded threshold and 1 reaches LightningBloomTreshold, so
		// with 1.0 recorded, a 2.5 target and a curve value of 0.5 the threshold is 1.75.
		settings.treshold = Mathf.Lerp (_startBloomTreshold, LightningBloomTreshold, curveTime);

		curveTime = BloomIntensityCurve.Evaluate (_lightningTimer);
		settings.intensity = Mathf.Lerp (_startBloomIntensity, LightningBloomIntensity, curveTime);

		_imageEffects.bloom = settings;
	}

	public void Reset()
	{
		_lightningTimer = 0f;
		Shader.DisableKeyword("LIGHTNING");

		if (_imageEffects == null)
		{
			return;
		}

		var settings = _imageEffects.bloom;
		settings.treshold = _startBloomTreshold;
		settings.intensity = _startBloomIntensity;
		_imageEffects.bloom = settings;
	}

	public void Shoot()
	{
		if (_imageEffects == null)
		{
			return;
		}

		Reset();
		Shader.EnableKeyword("LIGHTNING");
		var shakeInstance = _shaker.ShakeOnce(ShakeMagnitude, ShakeRoughness, ShakeFadeIn, ShakeFadeOut);
		
		shakeInstance.PositionInfluence = ShakePositionInfluence;
		shakeInstance.RotationInfluence = ShakeRotationInfluence;
	}

	/// <summary>
	/// Returns the time of the curve's last key, or 0 when the curve is missing or has no keys.
	/// </summary>
	private float GetCurveDuration(AnimationCurve curve)
	{
		if (curve == null)
		{
			return 0f;
		}

		if (curve.keys == null)
		{
			return 0f;
		}

		if (curve.keys.Length == 0)
		{
			return 0f;
		}

		return curve.keys[curve.keys.Length - 1].time;
	}
}
