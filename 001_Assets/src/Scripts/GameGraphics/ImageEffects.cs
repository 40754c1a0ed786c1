/*
 * Holds post-effect settings for the main camera: bloom and depth-of-field values set from
 * outside, an optional dofOverride, and an on/off switch for the camera. ApplyEffect returns the
 * source texture unchanged for every effect.
 */
using GameGUI;
using UnityEngine;

/// <summary>
/// Пост-эффекты главной камеры (блум, глубина резкости, размытие). Отрисовки здесь нет:
/// компонент хранит настройки эффектов, которые выставляет игра
/// </summary>
public class ImageEffects : MonoBehaviour
{
	public enum Downsample
	{
		NoDownsample,
		Downsample2x2,
		Downsample4x4
	}

	public enum BlurFilter
	{
		Gaussian5x5,
		Gaussian9x9,
		Gaussian13x13
	}

	public enum TextureEffect
	{
		Blur
	}

	[System.Serializable]
	public struct BloomSettings
	{
		public float intensity;
		public float treshold;
	}

	[System.Serializable]
	public class DofSettings
	{
		public float farStart;
		public float farEnd;
		public float farMaxCoC;
	}

	public Camera MainCamera;
	public BloomSettings bloom;
	public DofSettings dof = new DofSettings();

	public BlurSettings dofOverride { get; set; }

	public bool mainCameraEnabled
	{
		// Without an assigned camera, the getter reports false and the setter does nothing.
		get { return MainCamera != null && MainCamera.enabled; }
		set
		{
			if (MainCamera != null)
			{
				MainCamera.enabled = value;
			}
		}
	}

	public Texture2D ApplyEffect(Texture2D source, TextureEffect effect)
	{
		// The texture passes through as given.
		return source;
	}
}
