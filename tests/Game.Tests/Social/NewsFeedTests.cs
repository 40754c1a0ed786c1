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
			Assert.Equal("news/patchnote/title", field<Text>(gui.currentWindow, "_title").text);
		}

		private NewsFeedWindow openNews()
		{
			Assert.True(_start.toFirstRegion());
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			field<Button>(field<GlobalEventButton>(region, "_newsFeedBtn"), "_button").onClick.Invoke();

			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Assert.True(_start.runUntil(() => gui.currentWindow is NewsFeedWindow));
			NewsFeedWindow window = (NewsFeedWindow) gui.currentWindow;
			Assert.True(_start.runUntil(() => field<List<NewsFeedInfoWrapper>>(window, "_data") != null));
			return window;
		}
	}
}
