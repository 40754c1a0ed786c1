using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// The way in which a CinemaSequence can be started.
	/// </summary>
	public enum StartMethod
	{
		/// <summary>
		/// Will start as soon as it is placed.
		/// </summary>
		OnStart,
		/// <summary>
		/// Will only start when triggered.
		/// </summary>
		OnTrigger,
		/// <summary>
		/// Will only play when explicitly told to by a script using the CinemaSequence objects Play method.
		/// </summary>
		None
	}
}
