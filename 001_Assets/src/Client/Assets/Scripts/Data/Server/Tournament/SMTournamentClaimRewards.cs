namespace Data.Server.Tournament
{
    public class SMTournamentClaimRewards : SMBase
    {
		public const string CommandName = "tournament_claim_rewards";
		
		public string id;
		
		/// <summary>
		/// Command "tournament_claim_rewards" for one tournament id, kept unchanged.
		/// </summary>
		public SMTournamentClaimRewards(string id) : base(CommandName) {
			this.id = id;
        }
    }
}
