/*
 * Timeline action that takes the main camera's ProtectCameraFromWallClip on trigger. On each time
 * update it feeds that component a dolly-zoom offset that grows linearly from 0 to distance over
 * the action's duration.
 */
using UnityEngine;
using CinemaDirector;
using DarkTonic.MasterAudio;

[ExecuteInEditMode]
[CutsceneItem("Other", "Dolly Zoom", CutsceneItemGenre.GlobalItem)]
public class DollyZoomEvent : CinemaGlobalAction
{
	private ProtectCameraFromWallClip _cameraProtector;

	public float distance;
	
	public DollyZoomEvent()
	{
	 }

	public override void Trigger()
	{
		Camera cam = Camera.main;
		if(cam != null)
		{
			_cameraProtector = cam.GetComponent<ProtectCameraFromWallClip>();
		}
	}

	public override void End()
	{
	}

	public override void UpdateTime(float time, float deltaTime)
	{
		if(_cameraProtector == null)
		{
			return;
		}

		float currentTime = time/this.duration;
		currentTime = Mathf.Clamp01(currentTime);
		
		// For a distance of 2, a duration of 4 and a time of 1, the offset is 0.5.
		float delta = distance * currentTime;
		_cameraProtector.UpdateDollyZoom(delta);
	}
}
