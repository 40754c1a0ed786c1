/*
 * Opens the news feed through the region's news button and reads the window's _data list. xUnit
 * makes a new instance for each test, so each test has its own ServerStart, which Dispose ends.
 * openNews runs the start to the first region before the click. The third test changes the
 * player's news_feed state directly and calls the model's dataUpdate to see the open window
 * reorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Mission;
using Game.NewsFeed;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.NewsFeed;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Social
{
	/// <summary>The news feed opened from the region's news button against the server stand-in.</summary>
	public class NewsFeedTests : IDisposable
	{
		private readonly ServerStart _start = new ServerStart();

		public void Dispose()
		{
			_start.Dispose();
		}

		[Fact]
		public void the_news_button_opens_the_window_with_the_worlds_articles()
		{
			List<NewsFeedInfoWrapper> shown = field<List<NewsFeedInfoWrapper>>(openNews(), "_data");
			// The world's two articles, in the order shown.
			Assert.Equal(new[] { "n1", "n2" }, shown.Select(item => item.ident));
			Assert.Equal("A storm gathers over Tortuga: double gold this weekend!", shown[0].info.message);
		}

		[Fact]
		public void a_patch_note_opens_its_article_with_its_types_title()
		{
			NewsFeedWindow window = openNews();
			// the patch note's "more info" button
			window.onOpenButtonClick(field<List<NewsFeedInfoWrapper>>(window, "_data").First(item => item.ident == "n2"));

			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Assert.True(_start.runUntil(() => gui.currentWindow is NewsArticleWindow));
			Assert.Equal("Sloops sail faster and the tavern serves a new rum.", field<Text>(gui.currentWindow, "_articleText").text);
			// The title comes from the patch note's type, not from the article.
			Assert.Equal("news/patchnote/title", field<Text>(gui.currentWindow, "_title").text);
		}

		// news the server adds while the window is open comes in news_feed.list: the model's state handler is called as the
		// client calls it on that change
		[Fact]
		public void a_fresh_article_that_comes_while_the_window_is_open_shows_first()
		{
			NewsFeedWindow window = openNews();
			_start.ioc.getClass<IPlayerState>().state.news_feed.list["n3"] = new Data.GameObjects.GONewsFeedEvent
			{
				created_at = 1764547300, start_time = 1764547300, expiration_time = 1893456000,
				message = "The kraken was sighted off Nassau.", type = "news", subtype = "event"
			};
			((NewsFeedModel) _start.ioc.getClass<INewsFeedModel>()).dataUpdate(new Dictionary<string, object>());

			// The open window's list changes within dataUpdate itself, because no frame runs
			// before it is read.
			Assert.Equal(new[] { "n3", "n1", "n2" }, field<List<NewsFeedInfoWrapper>>(window, "_data").Select(item => item.ident));
		}

		private NewsFeedWindow openNews()
		{
			Assert.True(_start.toFirstRegion());
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			field<Button>(field<GlobalEventButton>(region, "_newsFeedBtn"), "_button").onClick.Invoke();

			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Assert.True(_start.runUntil(() => gui.currentWindow is NewsFeedWindow));
			NewsFeedWindow window = (NewsFeedWindow) gui.currentWindow;
			// _data is filled after the window opens, so the method waits for it before returning.
			Assert.True(_start.runUntil(() => field<List<NewsFeedInfoWrapper>>(window, "_data") != null));
			return window;
		}
	}
}
