namespace Data.Server.TreasureHunt
{
    public class SM_TH_Claim : SMBase
    {
		public const string CommandName = "treasure_hunt_claim_rewards";
		
		/// <summary>
		/// Argument-free "treasure_hunt_claim_rewards" command; only the name is set.
		/// </summary>
		public SM_TH_Claim() : base(CommandName) {}
    }
}
