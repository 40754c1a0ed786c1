/*
 * Declares the news feed model. callServerForNews takes an optional completion callback, getNews
 * and hasNews read the news list, and onDataUpdate reports changes.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.NewsFeed;

namespace GameGUI.Windows.NewsFeed
{
    public interface INewsFeedModel: IServerModel
    {
        event Action onDataUpdate;
        NewsFeedSettings settings { get; }
        void callServerForNews(Action onDone = null);

        List<NewsFeedInfoWrapper> getNews();
        bool hasNews();
        void testData();
    }
}
