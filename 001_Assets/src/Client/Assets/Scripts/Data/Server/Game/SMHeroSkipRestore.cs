/*
 * Holds two requests that differ only in command name, "hero_skip_time" and "hero_skip_time_free",
 * each carrying a hero id.
 */
namespace Data.Server.Game
{
    public class SMHeroSkipRestore : SMBase
    {
		public const string CommandName = "hero_skip_time";
		
		public string id;

		/// <summary>
		/// Leaves id null.
		/// </summary>
		public SMHeroSkipRestore() : base(CommandName) {}

		public SMHeroSkipRestore(string heroId) : base(CommandName) {
			this.id = heroId;
		}
    }
	
	public class SMHeroSkipRestoreFree : SMBase
	{
		public const string CommandName = "hero_skip_time_free";
		
		public string id;

		public SMHeroSkipRestoreFree(string heroId) : base(CommandName)
		{
			id = heroId;
		}
	} 
}
