namespace CinemaDirector
{
	/// <summary>
	/// Genre of TimelineTrack.
	/// </summary>
	public enum TimelineTrackGenre
	{
		/// <summary>
		/// A TimelineTrack that contains global actions (Master Timeline).
		/// </summary>
		GlobalTrack,
		/// <summary>
		/// A TimelineTrack that contains actions targeted at a single CinemaActor.
		/// </summary>
		ActorTrack,
		/// <summary>
		/// A TimelineTrack that contains actions targeted at multiple CinemaActors.
		/// </summary>
		MultiActorTrack,
		/// <summary>
		/// A TimelineTrack that contains character actions.
		/// </summary>
		CharacterTrack,
		/// <summary>
		/// A TimelineTrack that contains CinemaActions necessary for playing back its associated Shot.
		/// </summary>
		ShotTrack
	}
}
