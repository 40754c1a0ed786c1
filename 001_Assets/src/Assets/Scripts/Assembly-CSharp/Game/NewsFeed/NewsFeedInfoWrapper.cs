/*
 * Bundles a news feed event with its ident and its subtype settings.
 */
using Data.GameObjects;

namespace GameGUI.Windows.NewsFeed
{
    public class NewsFeedInfoWrapper
    {
        public string ident;

        public Game.NewsFeed.NewsFeedSettings.NewsFeedDataSubtype settings;

        public GONewsFeedEvent info;
    }
}
