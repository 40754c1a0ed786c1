using UnityEngine;
using System.Collections.Generic;

namespace CinemaDirector
{
	/// <summary>
	/// Interface for a track that can have a list of actors.
	/// </summary>
	public interface IMultiActorTrack
	{
		/// <summary>
		/// Gets the actors.
		/// </summary>
		List<Transform> Actors
		{
			// The getter returns a mutable List, so changing it may change the track's own
			// collection.
			get;
		}
	}
}
