/*
 * Builds the "news_feed" request, which carries no arguments.
 */
namespace Data.Server.NewsFeed
{
	public class NF_GetNews : SMBase
	{
		public const string CommandName = "news_feed";
		
		public NF_GetNews() : base(CommandName) {}
	}
}
