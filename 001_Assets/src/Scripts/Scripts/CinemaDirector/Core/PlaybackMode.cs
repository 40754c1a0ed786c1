using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Available playback modes for sequences.
	/// </summary>
	public enum PlaybackMode
	{
		/// <summary>
		/// Sequence can not be played back in either Runtime or Edit mode.
		/// </summary>
		Disabled,
		/// <summary>
		/// Sequence can only be played back at Runtime.
		/// </summary>
		Runtime,
		/// <summary>
		/// Sequence can only be played back in EditMode.
		/// </summary>
		EditMode,
		/// <summary>
		/// Sequence can be played back in Runtime or Edit Mode.
		/// </summary>
		RuntimeAndEdit
	}
}
