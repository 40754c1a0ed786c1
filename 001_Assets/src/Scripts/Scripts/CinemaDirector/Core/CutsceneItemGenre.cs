using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Various types that a cutscene item can be.
	/// </summary>
	public enum CutsceneItemGenre
	{
		//do not change values, these are used by parsers and asset references.
		/// <summary>
		/// ActorEvent that can animate a transform.
		/// </summary>
		ActorItem = 0,
		/// <summary>
		/// AudioClipEvent that can play an audioclip.
		/// </summary>
		AudioClipItem = 1,
		/// <summary>
		/// Event for controlling a Camera.
		/// </summary>
		CameraShot = 2,
		/// <summary>
		/// Event that that can animation property data utilizing a curve.
		/// </summary>
		CurveClipItem = 3,
		/// <summary>
		/// Event that does not effect any particular object or objects.
		/// </summary>
		GlobalItem = 4,
		/// <summary>
		/// Event that can trigger a mecanim state.
		/// </summary>
		MecanimItem = 5,
		/// <summary>
		/// Event that can animate multiple properties on multiple objects simultaneously.
		/// </summary>
		MultiActorCurveClipItem = 6,
		/// <summary>
		/// Event that can animate the translation and rotation of a Transform.
		/// </summary>
		TransformItem = 7,
		/// <summary>
		/// Event that can animate components.
		/// </summary>
		ComponentItem = 8

	}
}
