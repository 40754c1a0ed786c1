/*
 * Holds separate editor and runtime revert modes, plus CacheState returning RevertInfo snapshots.
 */
using UnityEngine;

namespace CinemaDirector.Helpers
{
	internal interface IRevertable
	{
		RevertMode EditorRevertMode { get; set; }
		RevertMode RuntimeRevertMode { get; set; }

		RevertInfo[] CacheState();
	}
}
