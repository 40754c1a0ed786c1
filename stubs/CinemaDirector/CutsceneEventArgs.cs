// Stand-in for the Cinema Director runtime (event data of cutscenes and shots).
using System;

namespace CinemaDirector
{
	public class CutsceneEventArgs : EventArgs
	{
	}

	public class ShotEventArgs : EventArgs
	{
	}
}
