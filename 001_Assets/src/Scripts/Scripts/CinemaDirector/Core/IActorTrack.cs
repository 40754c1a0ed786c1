using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Interface for a track that can have a required actor.
	/// </summary>
	public interface IActorTrack
	{
		/// <summary>
		/// The actor that this track requires.
		/// </summary>
		Transform Actor
		{
			// Read-only through this interface.
			get;
		}
	}
}
