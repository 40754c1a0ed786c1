// Stand-in for the Cinema Director runtime (ShotTrack: the track of camera shots, with the game's currentShot).
using UnityEngine;

namespace CinemaDirector
{
	public class ShotTrack : MonoBehaviour
	{
		// The shot of this track that covers the cutscene's running time, or null.
		public CinemaShot currentShot
		{
			get
			{
				foreach (CinemaShot shot in this.GetComponentsInChildren<CinemaShot>())
				{
					Cutscene cutscene = shot.Cutscene;
					if (cutscene != null && cutscene.RunningTime >= shot.Firetime && cutscene.RunningTime < shot.EndTime)
					{
						return shot;
					}
				}
				return null;
			}
		}
	}
}
