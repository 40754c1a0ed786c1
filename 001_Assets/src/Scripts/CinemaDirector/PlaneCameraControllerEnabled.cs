/*
 * Timeline event that turns camera updates on or off on the first PlaneCameraController found; it
 * does nothing when no such controller is active in the scene.
 */
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("Other", "Plane Camera Controller Enabled", CutsceneItemGenre.GlobalItem)]
	public class PlaneCameraControllerEnabled : CinemaGlobalEvent
	{
		public bool isEnabled = true;
	   
	    public override void Trigger()
	    {
			PlaneCameraController planeCameraController = Object.FindObjectOfType<PlaneCameraController>();
			if(planeCameraController != null)
			{
				planeCameraController.isCameraUpdateEnabled = isEnabled;
			}
	    }
	}
}
