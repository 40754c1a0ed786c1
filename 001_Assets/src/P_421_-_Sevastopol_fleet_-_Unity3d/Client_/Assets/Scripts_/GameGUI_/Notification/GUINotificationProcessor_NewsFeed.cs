namespace GameGUI.Notification
{
	using System.Collections.Generic;
	using System.Linq;

	using Data.GameObjects;
	using Game;
	using Game.TechTree;
	using GameGUI.Windows.NewsFeed;
	using Server;

	class NewsFeedStoreInfo
	{
		public const string SavePath = "news_feed_store.json";
		public long lastSeen;
	}

	/// <summary>
	/// Нотификатор, счетчики которых зависят от стейта игрока, содержащий новости игры.
	/// </summary>
	public class GUINotificationProcessor_NewsFeed : GUINotificationProcessor
	{
		private const string LogTag = "GUINotificationAggregator";

		private readonly IPlayerState _playerState;
		private readonly INewsFeedModel _model;
		private readonly IGameModel _gameModel;

		public GUINotificationProcessor_NewsFeed(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			IServer server,
			IPlayerState playerState,
			INewsFeedModel model,
			IGameModel gameModel)
			: base(guiNotificationAggregator, log, server)
		{
			this._playerState = playerState;
			this._model = model;
			this._gameModel = gameModel;

			this._model.onDataUpdate += this.onDataUpdate;
			// Local data is checked first. The server reply arrives later through onDataUpdate.
			this.onDataUpdate();
			this._model.callServerForNews(null);
		}

		private GONewsFeed news_feed
		{
			get
			{
				return this._playerState.state.news_feed;
			}
		}
		
		public override void Dispose()
		{
			base.Dispose();

			this._model.onDataUpdate -= this.onDataUpdate;
		}

		/// <summary>
		/// With no stored lastSeen (0), any news item counts as new. An empty news list never
		/// notifies. This method only sets the NewsFeed entry and never clears it.
		/// </summary>
		private void onDataUpdate()
		{
			var storage = this._gameModel.localLoad<NewsFeedStoreInfo>(NewsFeedStoreInfo.SavePath);

			List<NewsFeedInfoWrapper> news = this._model.getNews();

			long lastSeen = storage == null ? 0 : storage.lastSeen;

			var hasNewNews = news.Any(e => e.info.show_time > lastSeen || lastSeen == 0);
			if (hasNewNews)
			{
				List<string> saveList = new List<string> { NotificationType.NewsFeed.ToString() };
				this._guiNotificationAggregator.notificationsForType(NotificationType.NewsFeed, saveList);
			}
		}
	}
}
