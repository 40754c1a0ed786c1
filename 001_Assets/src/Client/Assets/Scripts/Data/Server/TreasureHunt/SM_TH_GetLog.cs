namespace Data.Server.TreasureHunt
{
    public class SM_TH_GetLog : SMBase
    {
		public const string CommandName = "treasure_hunt_get_log";
		
		/// <summary>
		/// Argument-free "treasure_hunt_get_log" request; only the name is set.
		/// </summary>
		public SM_TH_GetLog() : base(CommandName) {}
    }
}
