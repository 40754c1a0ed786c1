using System;
using CinemaDirector;
using EZCameraShake;

/// <summary>
/// Тряска камеры в катсцене; с onlyCrit трясет только на критическом ударе (спрашивает onCheckCrit)
/// </summary>
[CutsceneItem("Pirates", "Camera Shake", CutsceneItemGenre.GlobalItem)]
public class CameraShake : CinemaGlobalEvent
{
	public static event Func<bool> onCheckCrit;

	public bool onlyCrit;
	public float magnitude;
	public float roughness;
	public float fadeInTime;
	public float fadeOutTime;

	public override void Trigger()
	{
		if (onlyCrit && (onCheckCrit == null || !onCheckCrit()))
		{
			return;
		}
		if (CameraShaker.Instance != null)
		{
			CameraShaker.Instance.ShakeOnce(magnitude, roughness, fadeInTime, fadeOutTime);
		}
	}
}
