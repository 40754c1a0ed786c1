using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// The way in which a Track or Event may revert aspects of its state when it is stopped. This can be different from when it is paused or interupted.
	/// </summary>
	public enum RevertMode
	{
		/// <summary>
		/// Track or Event will revert to the state it was in when it was created.
		/// </summary>
		Revert,
		/// <summary>
		/// Track or Event will leave objects it effected in the last set state.
		/// </summary>
		Finalize
	}
}
