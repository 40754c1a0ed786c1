namespace Data.Server.Tournament
{
    public class SMTournamentEnter : SMBase
    {
		public const string CommandName = "tournament_enter";
		
		public string id;
		
		/// <summary>
		/// Command "tournament_enter" for one tournament id, kept unchanged.
		/// </summary>
		public SMTournamentEnter(string id) : base(CommandName) {
			this.id = id;
        }
    }
}
