/*
 * Builds the "heroes_merge" request: receiver goes into target and the heroes string into src.
 */
namespace Data.Server.Game
{
    public class SMHeroesMerge : SMBase
    {
		public const string CommandName = "heroes_merge";
		
		public string target;
		public string src;

		public SMHeroesMerge(string receiver, string heroes)
			: base(CommandName) {
			this.target = receiver;
			this.src = heroes;
		}
    }
}
