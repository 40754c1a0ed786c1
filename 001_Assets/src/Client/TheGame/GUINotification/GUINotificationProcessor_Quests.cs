/*
 * Turns changes in the player's quest state into GUI notifications. The constructor subscribes two
 * handlers to the current-quests path and one to the completed-quests path. It then runs the first
 * handler once without a message so the shop badges match state at startup. The first handler sets
 * the free-booster and cash-back shop badges and adds visible daily quests from the change to
 * QuestNew. The second enqueues popups for quests or achievements that reach completion. The
 * completed handler prunes finished-quest entries against the quests still current. Dispose
 * cancels the same three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game;
using Game.Quest;
using GameGUI;
using GameGUI.Notification;
using GameGUI.Windows.Quests;
using Server;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Quests:GUINotificationProcessor
	{
		private const string QuestsCompletedPath = "quests.completed";
		private const string QuestsCurrentPath = "quests.current";
		private readonly IPlayerState _playerState;
		private readonly IQuestsModel _questModel;

		public GUINotificationProcessor_Quests(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			IServer server,
			IPlayerState playerState,
			IQuestsModel questModel)
			:base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;
			_questModel = questModel;

			stateChangeTrack(QuestsCurrentPath, onCurrentQuestsChanged);
			stateChangeTrack(QuestsCurrentPath, onCurrentQuestsChangedNotif);
			// Startup pass with no message, so the shop badges reflect the current state before
			// any change arrives.
			onCurrentQuestsChanged(null, null);

			stateChangeTrack(QuestsCompletedPath, 	onCompletedQuestsChange);
		}

		public override void Dispose ()
		{
			base.Dispose ();
			stateChangeTrackCancel (QuestsCurrentPath, onCurrentQuestsChanged);
			stateChangeTrackCancel (QuestsCurrentPath, onCurrentQuestsChangedNotif);
			stateChangeTrackCancel (QuestsCompletedPath, 	onCompletedQuestsChange);
		}

		private void onCurrentQuestsChanged(string command, Dictionary<string, object> message)
		{
			GOPlayerQuest freeBoosterQuest;
			// The free-booster badge is shown only while that quest is in current quests with
			// status finished; any other case clears the type by passing null.
			if (_playerState.state.quests.current.TryGetValue ("quest_free_booster", out freeBoosterQuest) && 
				freeBoosterQuest.status == QuestStatus.finished) 
			{
				_guiNotificationAggregator.notificationsForType (NotificationType.ShopFreeBooster, new List<string>(){"booster_01"});
			}
                        else 
                        {
                                _guiNotificationAggregator.notificationsForType (NotificationType.ShopFreeBooster, null);
                        }

			GOPlayerQuest questCashBack;
			_playerState.state.quests.current.TryGetValue ("quest_cashback", out questCashBack);
			// The cash-back badge needs both the quest present and a buff_stash_gold entry in the
			// stash.
			if (questCashBack != null && _playerState.state.stash.by_name.ContainsKey("buff_stash_gold"))
			{
				_guiNotificationAggregator.notificationsForType (NotificationType.ShopCashBack, new List<string>(){"buff_stash_gold"});
			}
                        else 
                        {
                                _guiNotificationAggregator.notificationsForType (NotificationType.ShopCashBack, null);
                        }

                        var keys = Common.Utils.keys (message);
                        if (keys == null)
                        {
                                return;
                        }

			// The message keys are the quest entries touched by the change; they are copied so
			// entries can be removed while walking the list.
			var newQuests = new List<string>(keys);
			// Walks backwards so RemoveAt never shifts an index not yet visited.
			for (var i = newQuests.Count - 1; i >= 0; i--) 
			{
                                // The key is reduced to a field name and written back, so the
                                // surviving list holds plain quest ids.
                                var questId = newQuests[i] = Common.MergeObject.getFieldName(newQuests[i]);
				var wrapper = _questModel.wrapQuest(questId);
                                // Keeps only ids that wrap to a daily quest with a visible
                                // template.
                                if (wrapper == null || wrapper.template == null || wrapper.type != QuestType.daily || !wrapper.template.isVisible())
                                {
                                        newQuests.RemoveAt(i);
                                }
			}
			_guiNotificationAggregator.notificationsForTypeAdd(NotificationType.QuestNew, newQuests);
		}

		private void onCurrentQuestsChangedNotif(string command, Dictionary<string, object> message)
		{
			// Nothing is enqueued while the quests_lock global flag is set.
			if (_playerState.state.getGlobalFlag(GlobalFlags.quests_lock)) {
				return;
			}

			foreach (var questIdEntry in message) 
			{
				var questId = Common.MergeObject.getFieldName(questIdEntry.Key);
				var questWrapper = _questModel.wrapQuest(questId);
				// Skips unknown quests, complete quests, hidden quests and quests tagged
				// daily_quests_progress.
				if (questWrapper == null || questWrapper.template == null || questWrapper.isComplete || !questWrapper.template.isVisible() || questWrapper.template.hasTag(QuestTags.daily_quests_progress))
				{
					continue;
				}

				var achievement = questWrapper.template.isAchievement();
				// Achievements notify only once finished, whatever their counter.
				if (achievement && !questWrapper.isFinished) 
				{
					continue;
				}

				// проверка выполнения квеста
				int questCount;
				var playerCounter = QuestItemStatic.getPlayerCounter(_playerState.state, questWrapper, out questCount);

				// && binds tighter than ||, so the two cases are tested separately. Example: a
				// quest needing 5 items with counter 0 is skipped, while counter 2 enqueues with
				// doneCount 2 and count 5. A quest with a count of 0 or 1 notifies only when
				// finished.
				if (questCount > 1 && playerCounter == 0 || questCount <=1 && !questWrapper.isFinished) 
				{
					continue;
				}

                                
                                var data = new NotificationQueueItemData
				{
					type = achievement ? NotificationQueueItemData.Type.Achievement : NotificationQueueItemData.Type.Quest,
					id = questId
				};
				// Counts are attached only for multi-step quests.
				if (questCount > 1) 
				{
					data.doneCount = playerCounter;
					data.count = questCount;
				}

				_guiNotificationAggregator.enqueue (data);
			}
		}

		// здесь удаляем завершившиеся квесты из очереди
		private void onCompletedQuestsChange(string command, Dictionary<string, object> a)
		{
			// Snapshot of the ids still current, compared against the entries of each finished
			// type below.
			var current = _playerState.state.quests.current.Keys.ToList();

			_guiNotificationAggregator.removeObsolete(current,
				_guiNotificationAggregator.notificationsForType(NotificationType.DailyRewardClaim));
			_guiNotificationAggregator.removeObsolete(current,
			                                          _guiNotificationAggregator.notificationsForType(NotificationType.QuestFinished));
			_guiNotificationAggregator.removeObsolete (current,
			                                          _guiNotificationAggregator.notificationsForType (NotificationType.AchievementFinished));
			
			// Listeners of the two finished types are told to refresh after pruning;
			// DailyRewardClaim is pruned but not notified here.
			_guiNotificationAggregator.notifyUpdated (NotificationType.QuestFinished);
			_guiNotificationAggregator.notifyUpdated (NotificationType.AchievementFinished);
		}
	}
}
