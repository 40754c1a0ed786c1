namespace Data.Server {
	public class SMMCouplingClaim : SMBase
	{
		public const string CommandName = "coupling_claim";
		
		/// <summary>
		/// Argument-free "coupling_claim" command; only the name is set.
		/// </summary>
		public SMMCouplingClaim() : base(CommandName) {}	
	}
}
