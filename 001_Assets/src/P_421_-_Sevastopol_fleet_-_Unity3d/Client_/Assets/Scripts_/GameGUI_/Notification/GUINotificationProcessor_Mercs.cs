namespace GameGUI.Notification
{
	using System.Collections.Generic;

	using Data.GameObjects;
	using Game;

	using Server;

	/// <summary>
	/// Нотификатор, счетчики которых зависят от стейта игрока, содержащий наемников.
	/// </summary>
	public class GUINotificationProcessor_Mercs : GUINotificationProcessor
	{
		private const string MercsPath = "mercs";

		private readonly IPlayerState _playerState;
		private readonly IHeroesLibrary _heroesLibrary;

		public GUINotificationProcessor_Mercs(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			IServer server,
			IPlayerState playerState,
			IHeroesLibrary heroesLibrary)
			: base(guiNotificationAggregator, log, server)
		{
			this._playerState = playerState;
			this._heroesLibrary = heroesLibrary;

			// Tracks the mercs path and runs the handler once so state present before tracking is
			// covered.
			this.stateChangeTrack(MercsPath, this.onHeroesChanged);
			this.onHeroesChanged(null, null);
		}

		public override void Dispose()
		{
			base.Dispose();

			this.stateChangeTrackCancel(MercsPath, this.onHeroesChanged);
		}

		private void onHeroesChanged(string command, Dictionary<string, object> message)
		{
			var mercNotifications = new List<string>();
			Dictionary<string, PlayerHero> mercs = this._playerState.state.mercs;
			foreach (var item in mercs)
			{
				mercNotifications.Add(item.Key);
			}
		}
	}
}
