/*
 * Turns server state changes into a queue of in-game notifications with no duplicates. The
 * constructor tracks changes under the quest, tournament and hero task paths. The seven clan paths
 * are tracked only after the clan model first reports that its data is complete, and that handler
 * then unsubscribes itself. Each handler checks the changed values, the player state, or both, to
 * decide whether something worth notifying happened, then calls enqueue. The queue instance is
 * shared with NotificationQueueWaiter, which gets it at construction. Dispose disposes the waiter
 * and cancels all ten tracked paths.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Quest;
using GameGUI.Windows.Clan;
using GameGUI.Windows.Quests;
using JetBrains.Annotations;
using Server;
using Tournament = Data.GameObjects.Tournament;

namespace GameGUI.Notification
{
	public class NotificationQueue : ServerModel, INotificationQueue
    {
        #region members

        private const string LogTag = "NotificationQueue";

        [NotNull] private readonly ILog _log;
        [NotNull] private readonly IQuestsModel _questModel;
        [NotNull] private readonly IPlayerState _playerState;
        [NotNull] private readonly IClanModel _clanModel;
        [NotNull] private readonly NotificationQueueWaiter _queueWaiter;

        /// <summary>
        /// The waiter is given this same instance in the constructor, so anything enqueued here is
        /// in the collection it holds.
        /// </summary>
        public Queue<NotificationQueueItemData> queue { get; private set; }
        #endregion

        public NotificationQueue(IClanModel clanModel, IQuestsModel questModel, IPlayerState playerState, IGameModeWatcher gameModeWatcher, IGUILoader guiLoader, ILog log, IServer server)
            : base(log, server)
        {
            _log = log;
            _questModel = questModel;
            _playerState = playerState;
            _clanModel = clanModel;

            queue = new Queue<NotificationQueueItemData>();
            // The waiter must be built after the queue exists, because it takes the queue as an
            // argument.
            _queueWaiter = new NotificationQueueWaiter(gameModeWatcher, guiLoader, queue);

            this.stateChangeTrack("quests.current", onCurrentQuestsChanged);
            this.stateChangeTrack("tournaments.available", onTournamentsChanged);
            this.stateChangeTrack("hero_tasks.active", onHeroTasksActiveChanged);

            // Clan paths are not tracked here; clanReceivedDataComplete adds them once the clan
            // model has its data.
            _clanModel.onClanGetDataComplete += clanReceivedDataComplete;
        }

        private void clanReceivedDataComplete()
        {
            // The handler unsubscribes before tracking anything, so the seven clan paths are
            // registered only once even if the event fires again.
            _clanModel.onClanGetDataComplete -= clanReceivedDataComplete;

            this.stateChangeTrack("clan.invites", onClanInviteReceive);
            this.stateChangeTrack("clan.join_request_history", onClanRequestAccepted);
            this.stateChangeTrack("clan.requests", onClanJoinRequest);
            this.stateChangeTrack("clan.events", onClanEventChange);
            this.stateChangeTrack("clan.events_finished", onClanEventFinishChange);
            this.stateChangeTrack("clan.store", onClanStoreRefresh);
            this.stateChangeTrack("clan.stash", onClanStashAvailable);
        }

        public override void Dispose()
        {
            // The waiter is disposed before the tracked paths are cancelled, and base.Dispose runs
            // last.
            _queueWaiter.Dispose();

            stateChangeTrackCancel("quests.current", onCurrentQuestsChanged);
            stateChangeTrackCancel("tournaments.available", onTournamentsChanged);
            stateChangeTrackCancel("hero_tasks.active", onHeroTasksActiveChanged);

            stateChangeTrackCancel("clan.invites", onClanInviteReceive);
            stateChangeTrackCancel("clan.join_request_history", onClanRequestAccepted);
            stateChangeTrackCancel("clan.requests", onClanJoinRequest);
            stateChangeTrackCancel("clan.events", onClanEventChange);
            stateChangeTrackCancel("clan.events_finished", onClanEventFinishChange);
            stateChangeTrackCancel("clan.store", onClanStoreRefresh);
            stateChangeTrackCancel("clan.stash", onClanStashAvailable);

            base.Dispose();
        }

        public void enqueue(NotificationQueueItemData item)
        {
            // Duplicates are found with areSame, which needs an equal type and an equal non-null
            // id. For example, two Quest items with id "q1" give one entry, but a Quest "q1" and
            // an Achievement "q1" both go in. Items with a null id are never treated as
            // duplicates.
            if (queue.has(element => areSame(element, item)))
            {
                _log.LogFormat(LogTag, "adding notification '{0}' of '{1}' again! Skipping...", item.id, item.type);
                return;
            }

            queue.Enqueue(item);
            _log.LogFormat(LogTag, "enqueued '{0}' of '{1}'", item.id, item.type);

            // The waiter's init runs after every item that is actually added, and not when an item
            // is skipped.
            _queueWaiter.init();
        }

        private void onCurrentQuestsChanged([NotNull] string command, [NotNull] Dictionary<string, object> message)
        {
            // While the quests lock global flag is set, this change produces no quest or
            // achievement notifications at all.
            if (_playerState.state.getGlobalFlag(GlobalFlags.quests_lock))
                return;

            foreach (var jsonKeyAndValue in message)
            {
                // Each key of the change is passed through MergeObject.getFieldName to get the
                // quest id used for the wrapper and the notification.
                var id = MergeObject.getFieldName(jsonKeyAndValue.Key);

                var quest = _questModel.wrapQuest(id);
                // Completed quests, invisible templates and quests tagged for daily quest progress
                // never produce a notification.
                if (quest.isComplete || !quest.template.isVisible() || quest.template.hasTag(QuestTags.daily_quests_progress))
                    continue;

                var isAchievement = quest.template.isAchievement();
                // Achievements are only reported once they are finished, whatever their counter
                // says.
                if (isAchievement && !quest.isFinished)
                    continue;

                // Returns the player's progress on the quest and, through counterMax, the target
                // count.
                var playerCounter = QuestItemStatic.getPlayerCounter(_playerState.state, quest, out var counterMax);
                // Because && binds tighter than ||, this reads as two separate cases. With
                // counterMax 5, progress 0 is skipped and progress 2 goes on. With counterMax 1 or
                // less, the quest goes on only if it is finished.
                if (counterMax > 1 && playerCounter == 0 || counterMax <= 1 && !quest.isFinished)
                    continue;

                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = isAchievement ? NotificationQueueItemData.Type.Achievement : NotificationQueueItemData.Type.Quest,
                    id = id
                };

                // Progress numbers are filled in only for multi-step quests. For counterMax 5 and
                // progress 2, doneCount is 2 and count is 5; single-step items keep their
                // defaults.
                if (counterMax > 1)
                {
                    notificationQueueItemData.doneCount = playerCounter;
                    notificationQueueItemData.count = counterMax;
                }

                // Because duplicates are matched by type and id, a later progress update for a
                // quest whose item is still queued is dropped. The queued item keeps its older
                // doneCount.
                enqueue(notificationQueueItemData);
            }
        }

        private void onTournamentsChanged([NotNull] string command, [NotNull] Dictionary<string, object> message)
        {
            // The loop runs over every tournament available in the player state, not over the keys
            // of the message. Each tournament's new status and place are then looked up in the
            // message by its id.
            var tournaments = _playerState.state.tournaments;
            if (tournaments?.available == null)
                return;

            foreach (var availableKeyValue in tournaments.available)
            {
                var id = availableKeyValue.Key;
                var currTournamentData = availableKeyValue.Value;

                // Looks up "<id>.status" in the message. When that lookup yields null or a value
                // that is not an integer, an error is logged and no finish check is made for that
                // tournament.
                var statusObject = message.firstByPath($"{id}.status", true);
                if (statusObject == null || !int.TryParse(statusObject.ToString(), out var status))
                    _log.LogError(LogTag, "couldn't parse new status");
                else
                    enqueueFinishedTournament(id, currTournamentData.statused(), (Data.GameObjects.Tournament.TournamentStatus) status);

                // The place check runs only when the player's id is listed among the tournament's
                // users in the state, because the previous place is read from there.
                if (currTournamentData.users != null && currTournamentData.users.ContainsKey(_playerState.id))
                {
                    // Looks up "<id>.users.<player id>.place" in the message. A failed lookup or
                    // parse logs an error and skips the place comparison.
                    var placeObject = message.firstByPath($"{id}.users.{_playerState.id}.place", true);
                    var place = -1;
                    if (placeObject == null || !int.TryParse(placeObject.ToString(), out place))
                        _log.LogError(LogTag, "couldn't parse new place");
                    else
                        enqueuePlaceDownTournament(id, currTournamentData.users[_playerState.id].place, place);
                }
            }
        }

        private void onHeroTasksActiveChanged([NotNull] string command, [NotNull] Dictionary<string, object> message)
        {
            var heroTasks = _playerState.state.hero_tasks;

            // Nothing is done if the message is null or the player state has no active hero tasks.
            if (message == null || heroTasks == null || heroTasks.active == null)
                return;

            foreach (var jsonKeyAndValue in message)
            {
                var id = MergeObject.getFieldName(jsonKeyAndValue.Key);
                HeroTaskData healTaskData;
                // The id is queued only when the task is present among the active tasks in the
                // state and its status there is complete.
                if (heroTasks.active.TryGetValue(id, out healTaskData) && healTaskData.status == HeroTaskData.Status.complete)
                {
                    var notificationQueueItemData = new NotificationQueueItemData
                    {
                        type = NotificationQueueItemData.Type.HeroTaskFinished,
                        id = id
                    };
                    enqueue(notificationQueueItemData);
                }
            }
        }

        private void onClanInviteReceive(string message, [NotNull] Dictionary<string, object> after)
        {
            // A null change produces no invites.
            if (after == null)
                return;

            foreach (var jsonKeyAndValue in after)
            {
                // Keys already present in the state's invites are skipped, so only ids missing
                // from the current invites are queued.
                if (_playerState.state.clan.invites.ContainsKey(jsonKeyAndValue.Key)) continue;

                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = NotificationQueueItemData.Type.ClanInviteReceive,
                    id = jsonKeyAndValue.Key
                };
                enqueue(notificationQueueItemData);
            }
        }

        private void onClanRequestAccepted(string message, [NotNull] Dictionary<string, object> after)
        {
            var clan = _playerState.state.clan;
            // The message contents are not used. An item keyed by the clan id is queued when the
            // player is in a clan and that clan id appears in the state's join request history.
            if (!ClanGOHelper.isPlayerInClan || !_playerState.state.clan.join_request_history.ContainsKey(clan.id))
                return;

            var notificationQueueItemData = new NotificationQueueItemData
            {
                type = NotificationQueueItemData.Type.ClanRequestAccepted,
                id = clan.id
            };
            enqueue(notificationQueueItemData);
        }

        private void onClanJoinRequest(string message, [NotNull] Dictionary<string, object> after)
        {
            // Join requests are reported only to players who are in a clan and have the right to
            // apply requests.
            if (!ClanGOHelper.isPlayerInClan || !ClanGOHelper.PlayerRights.canApplyRequest)
                return;

            foreach (var jsonKeyAndValue in after)
            {
                // Requests already present in the state's requests are skipped.
                if (_playerState.state.clan.requests.ContainsKey(jsonKeyAndValue.Key)) continue;
                // Only entries whose status is the string "open" go on.
                if ((jsonKeyAndValue.Value as Dictionary<string, object>)["status"] as string != "open") continue;
                // This skips an entry only when it has a "type" that is not "clan_join". Entries
                // with no "type" at all pass through.
                if ((jsonKeyAndValue.Value as Dictionary<string, object>).ContainsKey("type")
                    && !((jsonKeyAndValue.Value as Dictionary<string, object>).ContainsKey("type")
                         && (jsonKeyAndValue.Value as Dictionary<string, object>)["type"] as string == "clan_join"))
                    continue;

                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = NotificationQueueItemData.Type.ClanJoinRequest,
                    id = jsonKeyAndValue.Key
                };
                enqueue(notificationQueueItemData);
            }
        }

        private void onClanEventChange(string message, [NotNull] Dictionary<string, object> after)
        {
            if (after == null)
                return;

            foreach (var jsonKeyAndValue in after)
            {
                // Event keys, after getFieldName, that already exist in the state's events are
                // skipped.
                if (_playerState.state.clan.events != null && _playerState.state.clan.events.ContainsKey(MergeObject.getFieldName(jsonKeyAndValue.Key)))
                    continue;

                // Each event is wrapped by the "ident" field of its value so that its template
                // type can be checked.
                var clanEvent = new Game.Clan.Event.ClanEventWrapper((jsonKeyAndValue.Value as Dictionary<string, object>)["ident"] as string);
                // Only boss events are reported, and only to players who lack the right to start a
                // boss themselves.
                if (clanEvent.template.type != Game.Clan.Event.ClanEventType.boss || ClanGOHelper.PlayerRights.canStartBoss)
                    continue;

                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = NotificationQueueItemData.Type.ClanBossStarted,
                    id = clanEvent.ident
                };
                enqueue(notificationQueueItemData);
            }
        }

        private void onClanStashAvailable(string message, [NotNull] Dictionary<string, object> after)
        {
            // The change itself is not read. An item is queued only when the state has a stash
            // with a non-empty salary list.
            if (_playerState.state.clan.stash == null || _playerState.state.clan.stash.salary == null || _playerState.state.clan.stash.salary.isListEmpty)
                return;

            var notificationQueueItemData = new NotificationQueueItemData
            {
                type = NotificationQueueItemData.Type.ClanStashAvailable,
                id = "stash"
            };

            enqueue(notificationQueueItemData);
        }

        private void onClanEventFinishChange(string message, [NotNull] Dictionary<string, object> after)
        {
            if (after == null)
                return;

            foreach (var jsonKeyAndValue in after)
            {
                // Finished event keys already present in the state's events_finished are skipped.
                if (_playerState.state.clan.events_finished != null && _playerState.state.clan.events_finished.ContainsKey(MergeObject.getFieldName(jsonKeyAndValue.Key)))
                    continue;

                var clanEvent = new Game.Clan.Event.ClanEventWrapper((jsonKeyAndValue.Value as Dictionary<string, object>)["ident"] as string);

                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = clanEvent.template.type == Game.Clan.Event.ClanEventType.boss
                        ? NotificationQueueItemData.Type.ClanBossFinished
                        : NotificationQueueItemData.Type.ClanEventFinished,
                    id = clanEvent.ident
                };
                enqueue(notificationQueueItemData);
            }
        }

        private void onClanStoreRefresh(string message, [NotNull] Dictionary<string, object> after)
        {
            // Nothing is queued if the state has no store, or if the change is null or has no
            // "started_at".
            if (_playerState.state.clan.store == null)
                return;

            if (after == null)
                return;

            if (!after.ContainsKey("started_at"))
                return;

            // A refresh is reported only when the incoming started_at string differs from the one
            // in the state. The fixed id "store" keeps at most one such item queued at a time.
            if (_playerState.state.clan.store.started_at == after["started_at"] as string)
                return;

            var notificationQueueItemData = new NotificationQueueItemData
            {
                type = NotificationQueueItemData.Type.ClanStoreRefresh,
                id = "store"
            };
            enqueue(notificationQueueItemData);
        }

        private void enqueueFinishedTournament(string id, Tournament.TournamentStatus prevStatus, Tournament.TournamentStatus newStatus)
        {
            // Only a move into Finished from another status counts. Finished to Finished queues
            // nothing, so repeated updates do not repeat the notice.
            if (prevStatus != Tournament.TournamentStatus.Finished && newStatus == Tournament.TournamentStatus.Finished)
            {
                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = NotificationQueueItemData.Type.TournamentFinished,
                    id = id
                };
                enqueue(notificationQueueItemData);
            }
        }

        private void enqueuePlaceDownTournament(string id, int prevPlace, int currentPlace)
        {
            // A larger place number is a lower rank. Going from place 3 to 5 queues a notice,
            // while 5 to 3 or 3 to 3 does not.
            if (currentPlace > prevPlace)
            {
                var notificationQueueItemData = new NotificationQueueItemData
                {
                    type = NotificationQueueItemData.Type.TournamentPlaceDown,
                    id = id
                };
                enqueue(notificationQueueItemData);
            }
        }

        private static bool areSame(NotificationQueueItemData element, NotificationQueueItemData item)
        {
            // A null id on the queued element never matches, so items without an id are never
            // considered the same.
            return element.type == item.type && element.id != null && element.id == item.id;
        }
    }
}
