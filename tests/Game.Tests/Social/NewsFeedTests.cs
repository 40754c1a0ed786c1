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
			Assert.True(_start.toFirstRegion());
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			field<Button>(field<GlobalEventButton>(region, "_newsFeedBtn"), "_button").onClick.Invoke();

			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			Assert.True(_start.runUntil(() => gui.currentWindow is NewsFeedWindow));
			NewsFeedWindow window = (NewsFeedWindow) gui.currentWindow;
			Assert.True(_start.runUntil(() => field<List<NewsFeedInfoWrapper>>(window, "_data") != null));
			List<NewsFeedInfoWrapper> shown = field<List<NewsFeedInfoWrapper>>(window, "_data");
			Assert.Equal(new[] { "n1" }, shown.Select(item => item.ident));
			Assert.Equal("A storm gathers over Tortuga: double gold this weekend!", shown[0].info.message);
		}
	}
}
