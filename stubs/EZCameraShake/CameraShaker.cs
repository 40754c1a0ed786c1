// Stand-in for EZ Camera Shake (CameraShaker: keeps the shakes of its camera and moves them on each frame; no camera is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
	public class CameraShaker : MonoBehaviour
	{
		public static CameraShaker Instance;

		private readonly List<CameraShakeInstance> _shakes = new List<CameraShakeInstance>();

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		// A shake that lasts until faded out.
		public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
		{
			var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime) { DeleteOnInactive = false };
			_shakes.Add(shake);
			return shake;
		}

		// A shake that fades in, then out at once.
		public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
		{
			var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime, 0f);
			_shakes.Add(shake);
			return shake;
		}

		private void Update()
		{
			for (int i = _shakes.Count - 1; i >= 0; i--)
			{
				CameraShakeInstance shake = _shakes[i];
				shake.update(Time.deltaTime);
				if (!shake.isShaking && shake.DeleteOnInactive)
				{
					_shakes.RemoveAt(i);
				}
			}
		}
	}
}
