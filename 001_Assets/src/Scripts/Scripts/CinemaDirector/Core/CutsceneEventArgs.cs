using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Delegate type for Cutscene related events.
	/// </summary>
	/// <param name="sender">Sender of the event.</param>
	/// <param name="e">Event data.</param>
	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);
}
