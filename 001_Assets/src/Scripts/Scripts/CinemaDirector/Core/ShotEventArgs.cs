using UnityEngine;

namespace CinemaDirector
{
    /// <summary>
    /// Delegate type for Shot events.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event data.</param>
    public delegate void ShotBeginsEventHandler(object sender, ShotEventArgs e);

    /// <summary>
	/// Delegate type for Shot events.
	/// </summary>
	/// <param name="sender">Sender of the event.</param>
	/// <param name="e">Event data.</param>
	public delegate void ShotEndsEventHandler(object sender, ShotEventArgs e);
}
