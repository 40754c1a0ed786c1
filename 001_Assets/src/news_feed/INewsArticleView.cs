/*
 * Declares an article dialog set up by init with one NewsFeedInfoWrapper.
 */
namespace GameGUI.Windows.NewsFeed
{
    public interface INewsArticleView : IGUIDialog, IGUIView
    {
        void init(NewsFeedInfoWrapper item);
    }
}
