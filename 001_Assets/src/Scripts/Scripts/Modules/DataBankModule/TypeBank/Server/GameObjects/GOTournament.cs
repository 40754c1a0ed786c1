namespace Data.GameObjects.Tournament
{
	public enum TournamentStatus
	{
		/// <summary>
		/// PreliminaryEnd is 100, so a check such as status &gt;= Finished is also true for it.
		/// </summary>
		Disabled = 0,
		Available = 1,
		Active = 2,
		Finished = 3,
		/// <summary>
		/// Турнир все ещё доступен, но по сумме попыток набрал очков
		/// </summary>
		PreliminaryEnd = 100
	}
}
