// Stand-in for EZ Camera Shake (CameraShakeInstance: one shake, its strength fading in and out over time; no camera is drawn).
using UnityEngine;

namespace EZCameraShake
{
	public class CameraShakeInstance
	{
		public float Magnitude;
		public float Roughness;
		public Vector3 PositionInfluence;
		public Vector3 RotationInfluence;
		public bool DeleteOnInactive = true;

		private float _fadeInDuration;
		private float _fadeOutDuration;
		private float _fade;
		private bool _fadingOut;
		private float _sustainLeft = -1f;

		public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime = 0f, float sustainTime = -1f)
		{
			Magnitude = magnitude;
			Roughness = roughness;
			_fadeInDuration = fadeInTime;
			_fadeOutDuration = fadeOutTime;
			_sustainLeft = sustainTime;
			_fade = fadeInTime > 0f ? 0f : 1f;
		}

		// Still shaking: not yet faded out.
		internal bool isShaking { get { return _fade > 0f || !_fadingOut; } }

		public void StartFadeOut(float fadeOutTime)
		{
			_fadeOutDuration = fadeOutTime;
			_fadingOut = true;
			if (fadeOutTime <= 0f)
			{
				_fade = 0f;
			}
		}

		// Moves the fades on by deltaTime.
		internal void update(float deltaTime)
		{
			if (_fadingOut)
			{
				_fade = _fadeOutDuration > 0f ? System.Math.Max(0f, _fade - deltaTime / _fadeOutDuration) : 0f;
				return;
			}
			if (_fade < 1f)
			{
				_fade = _fadeInDuration > 0f ? System.Math.Min(1f, _fade + deltaTime / _fadeInDuration) : 1f;
				return;
			}
			if (_sustainLeft >= 0f)
			{
				_sustainLeft -= deltaTime;
				if (_sustainLeft <= 0f)
				{
					StartFadeOut(_fadeOutDuration);
				}
			}
		}
	}
}
