namespace GameGUI.Notification
{
	using System.Collections.Generic;

	using Data.GameObjects;
	using Game;
	using Game.Chat;
	using Game.TechTree;

	using Server;

	/// <summary>
	/// Нотификатор, счетчики которых зависят от стейта игрока, содержащий герров.
	/// </summary>
	public class GUINotificationProcessor_Heroes : GUINotificationProcessor
	{
		private const string HeroesPath = "heroes.by_id";
		private const string HeroTasksPath = "hero_tasks.active";

		private readonly IPlayerState _playerState;
		private readonly IHeroesLibrary _heroesLibrary;

		private readonly LazyInjection<ITechTreeModel> _techTreeModel = new LazyInjection<ITechTreeModel>();

		public GUINotificationProcessor_Heroes(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			IServer server,
			IPlayerState playerState,
			IHeroesLibrary heroesLibrary)
			: base(guiNotificationAggregator, log, server)
		{
			this._playerState = playerState;
			this._heroesLibrary = heroesLibrary;

			this.stateChangeTrack(HeroesPath, this.onHeroesChanged);
			// Handlers are run once by hand so state present before tracking is reflected. The
			// active-task handler is not, because it acts only on a change message.
			this.onHeroesChanged(null, null);

			this.stateChangeTrack(HeroTasksPath, this.onHeroTasksActiveChanged);

			this.stateChangeTrack("hero_tasks", this.onHeroTasksChanged);
			this.onHeroTasksChanged(null, null);
		}

		public override void Dispose()
		{
			base.Dispose();

			this.stateChangeTrackCancel(HeroesPath, this.onHeroesChanged);
			this.stateChangeTrackCancel(HeroTasksPath, this.onHeroTasksActiveChanged);
			this.stateChangeTrackCancel("hero_tasks", this.onHeroTasksChanged);
		}

		private void onHeroesChanged(string command, Dictionary<string, object> message)
		{
			var lockedHeroNotifications = new List<string>();
			var unlockedHeroNotifications = new List<string>();
			Dictionary<string, PlayerHero> heroes = this._playerState.state.heroes.by_id;
			foreach (var item in heroes)
			{
				// Upgradable heroes that are locked go to HeroUnlock, and unlocked ones go to
				// HeroUpgrade.
				if (item.Value.isUpgradable(this._heroesLibrary))
				{
					if (item.Value.isLocked())
					{
						lockedHeroNotifications.Add(item.Key);
					}
					else
					{
						unlockedHeroNotifications.Add(item.Key);
					}
				}
			}

			this._guiNotificationAggregator.notificationsForType(NotificationType.HeroUnlock, lockedHeroNotifications);
			this._guiNotificationAggregator.notificationsForType(NotificationType.HeroUpgrade, unlockedHeroNotifications);

			if (this._techTreeModel.instance.isSendNotif())
			{
				this._guiNotificationAggregator.notificationsForType(
					NotificationType.ShipUpgrade, new List<string> { "shipUpgrade" });
			}
		}

		private void onHeroTasksActiveChanged(string command, Dictionary<string, object> message)
		{
			var heroTasks = this._playerState.state.hero_tasks;
			if (message == null || heroTasks == null || heroTasks.active == null)
			{
				return;
			}

			foreach (var m in message)
			{
				// Message keys are mapped to task ids. Only tasks that are now complete are
				// queued.
				var fieldName = Common.MergeObject.getFieldName(m.Key);
				HeroTaskData heroTaskData;
				if (heroTasks.active.TryGetValue(fieldName, out heroTaskData) &&
				    heroTaskData.status == HeroTaskData.Status.complete)
				{
					var notifData = new NotificationQueueItemData
					{
						type = NotificationQueueItemData.Type.HeroTaskFinished,
						id = fieldName
					};
					this._guiNotificationAggregator.enqueue(notifData);
				}
			}
		}

		private void onHeroTasksChanged(string command, Dictionary<string, object> message)
		{
			Dictionary<string, HeroTaskData> active = this._playerState.state.hero_tasks.active;
			if (active == null)
			{
				return;
			}

			var activeHeroTasks = new List<string>(Common.Utils.keys(active));
			// Seen HeroTaskNew entries for tasks no longer active are pruned before the lists are
			// rebuilt.
			this._guiNotificationAggregator.removeObsoleteSeen(activeHeroTasks, NotificationType.HeroTaskNew);

			// A status with no tasks passes a null list.
			List<string> claimHeroTasks = null;
			List<string> newHeroTasks = null;
			foreach (var item in active)
			{
				HeroTaskData task = item.Value;
				string key = item.Key;
				if (task.status == HeroTaskData.Status.complete)
				{
					claimHeroTasks = claimHeroTasks ?? new List<string>();
					claimHeroTasks.Add(key);
				}
				else if (task.status == HeroTaskData.Status.open)
				{
					newHeroTasks = newHeroTasks ?? new List<string>();
					newHeroTasks.Add(key);
				}
			}

			this._guiNotificationAggregator.notificationsForType(NotificationType.HeroTaskClaim, claimHeroTasks);
			this._guiNotificationAggregator.notificationsForType(NotificationType.HeroTaskNew, newHeroTasks);
		}
	}
}
