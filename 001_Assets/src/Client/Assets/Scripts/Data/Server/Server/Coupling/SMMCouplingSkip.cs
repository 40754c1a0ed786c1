namespace Data.Server {
	public class SMMCouplingSkip : SMBase
	{
		public const string CommandName = "coupling_skip";
		
		/// <summary>
		/// Argument-free "coupling_skip" command; only the name is set.
		/// </summary>
		public SMMCouplingSkip() : base(CommandName) {}	
	}
}
