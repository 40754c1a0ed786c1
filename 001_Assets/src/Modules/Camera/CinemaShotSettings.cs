/*
 * Manages a cutscene shot's camera field of view. In the editor outside play mode, it watches the
 * shot camera while the shot is triggered and copies manual field-of-view changes into cameraFov.
 * setCameraProperties applies cameraFov with a small random variation shared across shots, then
 * resets the camera's wall-clip component.
 */
using System;
using UnityEngine;
using CinemaDirector;

[ExecuteInEditMode]
[RequireComponent(typeof(CinemaShot))]
public class CinemaShotSettings : MonoBehaviour {

	public float cameraFov = 52;
	const float FOVRandom = 2.25f;
	public bool isNearDOF;
	public bool cameraWatcher;
	bool _triggered;

	float _camFOVValue;
	CinemaShot _shot;

	private CinemaShot shot {
		get {
			if (_shot == null) {
				_shot = GetComponent<CinemaShot>();
			}
			return _shot;
		}
	}

	private Camera shotCamera {
		get {
			// Reads the cached field directly, so it depends on Awake having filled it through the
			// shot property.
			return _shot.shotCamera;
		}
	}

	void Awake() {
		shot.onTrigger += onTriggered;
		shot.onEnd += onEnded;
		cameraWatcher = !Application.isPlaying;
	}
	
	void Update() {
		if (cameraWatcher && shotCamera != null && _triggered && shotCamera.fieldOfView != _camFOVValue) {
			_camFOVValue = shotCamera.fieldOfView;
			fovIsChanged(_camFOVValue);
		}
	}

	void onTriggered(CinemaShot shot) {
		if (!_triggered) {
			_triggered = true;
		}
	}

	void onEnded(CinemaShot shot) {
		_triggered = false;
	}

	/// <summary>
	/// This value is static, so all instances share it. A shot whose cameraFov lies within 2.75 of
	/// the last chosen value reuses that value: stored 50 with cameraFov 52 gives 50. Otherwise a
	/// new value is drawn, so cameraFov 60 draws between 57.75 and 60, never below 15.
	/// </summary>
	static float storedFovValue;
	public void setCameraProperties() {
		if (shotCamera == null) {
			return;
		}
		if (shotCamera.fieldOfView != cameraFov) {
			shotCamera.fieldOfView = cameraFov;
		}
		if (shotCamera.fieldOfView < storedFovValue - 2.75f ||
			shotCamera.fieldOfView > storedFovValue + 2.75f) {
			float camFOV = UnityEngine.Random.Range(cameraFov, cameraFov - FOVRandom);
			if (camFOV > 15f) {
				shotCamera.fieldOfView = camFOV;
			} else {
				shotCamera.fieldOfView = 15f;
			}
			storedFovValue = shotCamera.fieldOfView;
		} else {
			shotCamera.fieldOfView = storedFovValue;
		}
		var clipComponent = shotCamera.GetComponent<ProtectCameraFromWallClip>();
		if (clipComponent != null) {
			clipComponent.Reset();
		}
	}

	void fovIsChanged(float newFOV) {
		CinemaShot shot = getCurrentShot();
		if (shot != null) {
			cameraFov = newFOV;
		}
	}

	/// <summary>
	/// Searches this object and its children, inactive ones included, for a shot whose cutscene
	/// time lies within its firing window.
	/// </summary>
	CinemaShot getCurrentShot() {
		CinemaShot[] Shots = transform.GetComponentsInChildren<CinemaShot>(true);
		return Array.Find(Shots, delegate(CinemaShot shot){
			return shot.Cutscene.RunningTime >= shot.Firetime && shot.Cutscene.RunningTime < shot.Firetime + shot.Duration;
		});
	}
}
