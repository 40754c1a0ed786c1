/*
 * Keeps, per notification type, the list of pending notification ids and the ids already seen, and
 * pushes the filtered pending lists to registered Notifiable listeners whenever a type changes.
 * The constructor loads the saved state for the current player first, then prunes stale ids and
 * seeds hero and weekly-quest state, because every later step reads `_list`, `_seen` and `_saved`.
 * State is written back to a local JSON file on application quit or on Dispose. A separate queue
 * of popup items is deduplicated here and handed to a waiter that shares the same queue instance.
 * Extension helpers compute newly appeared keys or values, and an abstract server-model base gives
 * processors the aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Common;
using UnityEngine;
using Platform.App;
using Game;
using Game.Quest;
using Server;

namespace GameGUI.Notification
{
    /// <summary>
    /// Binds the aggregator as the implementation of its interface in the IoC container.
    /// </summary>
    public class GUINotificationAggregatorServiceInitializer : Core.IServiceInitializer
    {
        public void registerServices(Core.IIoC ioc)
        {
            ioc.register<IGUINotificationAggregator, GUINotificationAggregator>();
        }
    }

    /// <summary>
    /// The two public method groups work in two layers: the id-level calls (notifyUpdated with an
    /// id, removeNotification, notificationsForTypeAdd) edit `_list`, and the type-level
    /// notifyUpdated re-sends the filtered state to every listener subscribed to that type.
    /// </summary>
    public class GUINotificationAggregator : IGUINotificationAggregator, IDisposable
    {
        private const string LogTag = "GUINotificationAggregator";
        private const string NotificationsSaveFile = "notifications.json";
        private readonly ILog _log;
        private readonly IApplicationBehaviour _applicationBehaviour;
        private readonly IPlayerState _playerState;
        private readonly IGameModel _gameModel;
        private NotificationSaves _saved;
        /// <summary>
        /// Pending ids per type; a type with no pending ids is normally removed rather than kept
        /// empty, though the single-argument notificationsForType getter inserts empty entries.
        /// </summary>
        private Dictionary<NotificationType, List<String>> _list;
        /// <summary>
        /// Ids the player has acknowledged per type; notificationsForTypeAdd filters these out so
        /// they are not raised again.
        /// </summary>
        private Dictionary<NotificationType, List<String>> _seen;
        /// <summary>
        /// Each listener mapped to the types it subscribed to; updateNotifiable reads this to
        /// decide what to send.
        /// </summary>
        private Dictionary<Notifiable, List<NotificationType>> _notifiables = new Dictionary<Notifiable, List<NotificationType>>();

        /// <summary>
        /// This same queue instance is passed to the waiter, so items added in enqueue are visible
        /// to it.
        /// </summary>
        private Queue<NotificationQueueItemData> _queue;
        private readonly NotificationQueueWaiter _queueWaiter;

        /// <summary>
        /// Types listed here are ignored by removeNotifications, removeNotification and
        /// seenNotifications, and are skipped on both load and save, so they live only for the
        /// current session.
        /// </summary>
        private readonly List<NotificationType> PermanentNotifications = new List<NotificationType>()
        {
            NotificationType.TournamentFinished,
            NotificationType.QuestFinished,
            NotificationType.AchievementFinished,
            NotificationType.HeroUnlock,
            NotificationType.HeroUpgrade,
            NotificationType.PvPBuildingReward,
            NotificationType.DailyRewardClaim,
            NotificationType.DailyRewardBuy,
            NotificationType.SocialHelpshift,
            NotificationType.HeroTaskClaim,
        };

        /// <summary>
        /// These can be cleared normally but are dropped on load and never written to the save
        /// file.
        /// </summary>
        private readonly List<NotificationType> DontSaveNotifications = new List<NotificationType>()
        {
            NotificationType.ClanStash,
        };

        public GUINotificationAggregator(
            ILog log,
            IApplicationBehaviour applicationBehaviour,
            IPlayerState playerState,
            IGameModel gameModel,
            IGameModeWatcher gameModeWatcher,
            IGUILoader guiLoader
        )
        {
            _log                = log;
            _applicationBehaviour = applicationBehaviour;
            _playerState        = playerState;
            _gameModel          = gameModel;
            _queue = new Queue<NotificationQueueItemData>();
            _queueWaiter = new NotificationQueueWaiter(gameModeWatcher, guiLoader, _queue);

            // Must run first: it creates `_list`, `_seen` and `_saved`, which the following checks
            // read and mutate.
            loadSavedNotifications();
            cleanObsolete();
            checkHeroNew();
            checkCurrentWeeklyQuest();

            // Persists state if the app quits without Dispose being called.
            _applicationBehaviour.onQuit += saveNotifications;
        }

        public void Dispose()
        {
            // Unsubscribing before the explicit save keeps a later quit event from saving a second
            // time through this instance.
            _applicationBehaviour.onQuit -= saveNotifications;
            _queueWaiter.Dispose();
            saveNotifications();
        }

        /// <summary>
        /// On the first run for a player (no seen entry for HeroNew), every hero the player already
        /// owns is added and then marked seen, so existing heroes are not announced as new. After
        /// that, any HeroNew ids still pending from the save are cleared at startup.
        /// </summary>
        private void checkHeroNew()
        {
            if (!_seen.ContainsKey(NotificationType.HeroNew))
            {
                notificationsForTypeAdd(NotificationType.HeroNew, _playerState.state.heroes.by_id.keys().ToList());
                seenNotifications(NotificationType.HeroNew);
            }
            removeNotifications(NotificationType.HeroNew);
        }

        /// <summary>
        /// Raises a single Weekly notification with id "weekly" when the current weekly faction
        /// differs from the one remembered in the save; when there is no current faction or it is
        /// the final one, Weekly notifications are cleared instead.
        /// </summary>
        private void checkCurrentWeeklyQuest()
        {
            bool isFinal;
            var faction = WeeklyQuestHelper.getCurrentWeeklyFaction(
                WeeklyQuestHelper.getOrderedWeeklyFactions(),
                out isFinal
            );

            if (faction == null || isFinal)
            {
                notificationsForType(NotificationType.Weekly, null);
                return;
            }

            var current = faction.ToString();
            if (current != _saved.weekly_faction)
            {
                _saved.weekly_faction = current;
                notifyUpdated(NotificationType.Weekly, "weekly");
            }
        }

        /// <summary>
        /// Two queue items count as duplicates only if types match and both share the same non-null
        /// id; items with a null id never match, so they are always enqueued.
        /// </summary>
        private static bool areSame(NotificationQueueItemData element, NotificationQueueItemData item)
        {
            return element.type == item.type
                && element.id != null
                && element.id == item.id;
        }

        // NotificationAggregator >>>
        public void addNotifiable(Notifiable listener, params NotificationType[] notificationTypes)
        {
            // Copies the params array so the stored list is independent of the caller's array.
            var notificationList = new List<NotificationType>(notificationTypes);

            // A second subscription by the same listener replaces its type list rather than
            // merging; the error is logged but the call still succeeds.
            if (_notifiables.ContainsKey(listener))
            {
                _log.LogErrorFormat(LogTag, "the '{0}' Notifiable is subscribing again!", listener.name);
                _notifiables[listener] = notificationList;
            }
            else
            {
                _notifiables.Add(listener, notificationList);
            }

            // Sends the current state right away so a new listener does not wait for the next
            // change.
            updateNotifiable(listener);
        }

        public void removeNotifiable(Notifiable listener)
        {
            _notifiables.Remove(listener);
        }

        public void removeNotifications(NotificationType notificationType)
        {
            if (this.PermanentNotifications.Contains(notificationType) || !this._list.ContainsKey(notificationType))
            {
                return;
            }
            this._log.LogFormat(
                LogTag,
                "removing all notifications for type '{0}'",
                notificationType
            );
            // Passing null removes the type from `_list` and notifies its listeners.
            notificationsForType(notificationType, null);
        }

        /// <summary>
        /// Does nothing unless the id is currently pending for a non-permanent type; otherwise
        /// removes it in place and refreshes that type's listeners.
        /// </summary>
        public void removeNotification(NotificationType notificationType, string notificationId)
        {
            if (this.PermanentNotifications.Contains(notificationType)
                || !this._list.ContainsKey(notificationType)
                || !this._list[notificationType].Contains(notificationId))
            {
                return;
            }

            _log.LogFormat(
                LogTag,
                "removing notification '{0}' for type '{1}'",
                notificationId,
                notificationType
            );

            var notifications = _list[notificationType];
            notifications.Remove(notificationId);

            notifyUpdated(notificationType);
        }

        /// <summary>
        /// Moves all pending ids of a type into `_seen` and then clears the pending type. Example:
        /// seen [a], pending [a, b] gives pending [b] after the RemoveAll, seen [a, b], and then
        /// pending is removed.
        /// </summary>
        public void seenNotifications(NotificationType notificationType)
        {
            if (this.PermanentNotifications.Contains(notificationType) || !this._list.ContainsKey(notificationType))
            {
                return;
            }
            this._log.LogFormat(
                LogTag,
                "seen all notifications for type '{0}'",
                notificationType
            );

            var notifications = _list[notificationType];
            List<string> seen;
            if (_seen.TryGetValue(notificationType, out seen) && seen != null)
            {
                // This mutates the list stored in `_list`, which is about to be removed anyway, so
                // only new ids are appended to seen.
                notifications.RemoveAll(seen.Contains);
                seen.AddRange(notifications);
            }
            else
            {
                // Copies the list because the pending entry is removed just after, and seen must
                // not share its instance.
                _seen[notificationType] = new List<string>(notifications);
            }

            notificationsForType(notificationType, null);
        }

        /// <summary>
        /// Returns the live list stored in `_list`, inserting an empty one if the type is absent;
        /// callers such as notifyUpdated mutate it directly, and the inserted empty entry stays
        /// until something replaces or removes it.
        /// </summary>
        public List<string> notificationsForType(NotificationType type)
		{
            if (!_list.ContainsKey(type))
            {
                _list.Add(type, new List<string>());
            }
			return _list[type];
		}

        /// <summary>
        /// Merges new ids into a type, dropping ids already seen or already pending; the caller's
        /// list is filtered in place. Example: seen [a], pending [b], input [a, b, c] leaves input
        /// [c] and pending [b, c].
        /// </summary>
        public void notificationsForTypeAdd(NotificationType type, List<string> notifications)
        {
            if (notifications == null || notifications.Count == 0)
            {
                return;
            }

            List<string> seen;
            if (_seen.TryGetValue(type, out seen) && seen != null)
            {
                notifications.RemoveAll(seen.Contains);
            }

            List<string> current;
            if (_list.TryGetValue(type, out current) && current != null)
            {
                notifications.RemoveAll(current.Contains);
                // Concat builds a new list, so notificationsForType sees a different sequence and
                // reports the change; if filtering left nothing, the copy equals the old list and
                // no update fires.
                current = current.Concat(notifications).ToList();
            }
            else
            {
                current = notifications;
            }

            notificationsForType(type, current);
        }

        /// <summary>
        /// Replaces a type's pending ids: null or empty removes the type, a new type is added, and
        /// an existing type is replaced only when the sequence differs. Listeners are notified only
        /// when something actually changed.
        /// </summary>
        public void notificationsForType(NotificationType type, List<string> notifications)
        {
            var changed = false;
            if (notifications == null || notifications.Count == 0)
            {
                // Remove returns false when the type was absent, so clearing an absent type
                // triggers no update.
                changed = _list.Remove(type);
            }
            else if (!_list.ContainsKey(type))
            {
                _list.Add(type, notifications);
                changed = true;
            }
            else
            {
                var list = _list[type];
                if (!Utils.sequenceEqual(list, notifications))
                {
                    // Stores the caller's list instance itself, so later changes the caller makes
                    // to it affect the pending state.
                    _list[type] = notifications;
                    changed = true;
                }
            }

            if (changed)
            {
                notifyUpdated(type);
                _log.LogFormat(
                    LogTag,
                    "notifications for '{0}' replaced with '{1}'",
                    type,
                    notifications == null || notifications.Count <= 0 ? "null" : notifications[0]
                );
            }
        }

        public void enqueue(NotificationQueueItemData item)
        {
            // Skips an item that matches one already queued, per areSame.
            if (_queue.has(element => areSame(element, item)))
            {
                _log.LogFormat(
                    LogTag,
                    "adding notification '{0}' of '{1}' again! Skipping...",
                    item.id,
                    item.type
                );
                return;
            }

            _queue.Enqueue(item);
            _log.LogFormat(
                LogTag,
                "enqueued '{0}' of '{1}'",
                item.id,
                item.type
            );

            // Called after every successful enqueue, so the waiter is initialised each time an
            // item is added.
            _queueWaiter.init();
        }

        /// <summary>
        /// Adds one id to a type's pending list unless it is empty or already present, and
        /// refreshes that type's listeners only when it was new. The getter here may leave an empty
        /// entry for the type even when the id is rejected as a duplicate.
        /// </summary>
        public void notifyUpdated(NotificationType notificationType, string notificationId)
        {
            if (String.IsNullOrEmpty(notificationId))
            {
                _log.LogErrorFormat(
                    LogTag,
                    "received empty notification id for type '{0}'",
                    notificationType
                );
                return;
            }

            var notifications = notificationsForType(notificationType);
            if (notifications.Contains(notificationId))
            {
                return;
            }

            _log.LogFormat(
                LogTag,
                "adding notification '{0}' for type '{1}'",
                notificationId,
                notificationType
            );
            notifications.Add(notificationId);

            notifyUpdated(notificationType);
        }

        /// <summary>
        /// With no type, every listener is refreshed; otherwise only listeners subscribed to that
        /// type.
        /// </summary>
        public void notifyUpdated(NotificationType? type = null)
        {
            foreach (var pair in _notifiables)
            {
                if (type == null || pair.Value.Contains(type.Value))
                {
                    updateNotifiable(pair.Key);
                }
            }
        }

        /// <summary>
        /// Drops from `saved` every id not in `current`, editing `saved` in place. Iterating
        /// backwards keeps RemoveAt from skipping the element that shifts into the removed slot.
        /// </summary>
        public void removeObsolete(List<String> current, List<String> saved)
        {
            for (var i = saved.Count - 1; i >= 0; i--)
            {
                if (!current.Contains(saved[i]))
                {
                    saved.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Keeps only the seen ids still present in `current`, and removes the type from `_seen`
        /// when none remain.
        /// </summary>
        public void removeObsoleteSeen(List<String> current, NotificationType type)
        {
            List<String> seen;
            if (this._seen.TryGetValue(type, out seen))
            {
                seen.RemoveAll(item => !current.Contains(item));
                if (seen.Count == 0)
                {
                    this._seen.Remove(type);
                }
            }
        }
        // <<< NotificationAggregator

        private void updateNotifiable(Notifiable notifiable)
        {
            // Throws if the listener is not registered, since the indexer is used; callers pass
            // only keys from `_notifiables`.
            var types = _notifiables[notifiable];
            var notifications = _list
                .Where(pair => types.Contains(pair.Key))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            removeLocked(notifications);

            notifiable.update(notifications);
        }

        /// <summary>
        /// Removes from the given dictionary every type blocked by a lock whose global flag is set
        /// on the player state; a type is blocked if any set lock lists it.
        /// </summary>
        private void removeLocked(Dictionary<NotificationType, List<string>> notifications)
        {
            List<NotificationType> toRemove = null;
            foreach (var notification in notifications)
            {
                var type = notification.Key;
                foreach (var locker in NotificationUtils.NotificationLock)
                {
                    if (this._playerState.state.getGlobalFlag(locker.Key) && locker.Value.Contains(type))
                    {
                        // Removals are collected first because a dictionary cannot be changed
                        // while it is being enumerated.
                        toRemove = toRemove ?? new List<NotificationType>();
                        if (!toRemove.Contains(type))
                        {
                            toRemove.Add(type);
                        }
                    }
                }
            }

            if (toRemove != null)
            {
                foreach (var item in toRemove)
                {
                    notifications.Remove(item);
                }
            }
        }

        /// <summary>
        /// Keeps only RegionBoss ids that are the first active episode of an active mission whose
        /// key starts with "landmark". It then prunes seen QuestNew and HeroNew ids against the
        /// player's current quests and heroes.
        /// </summary>
        private void cleanObsolete()
        {
            // The getter inserts an empty RegionBoss entry if none exists, so the check below is
            // always on a real list.
            var list = notificationsForType(NotificationType.RegionBoss);
            if (list.Count != 0)
            {
                var current = new List<string>();
                foreach (var missionPair in _playerState.state.missions.active)
                {
                    if (!missionPair.Key.StartsWith("landmark"))
                    {
                        continue;
                    }
                    var episodes = missionPair.Value.active_episodes;
                    if (episodes == null)
                    {
                        continue;
                    }
                    current.addNotNull(episodes.first());
                }
                // Edits the stored RegionBoss list in place; no listeners are notified because
                // this runs in the constructor before any can subscribe.
                removeObsolete(current, notificationsForType(NotificationType.RegionBoss));
            }

            cleanObsoleteSeen(_playerState.state.quests.current, NotificationType.QuestNew);
            cleanObsoleteSeen(_playerState.state.heroes.by_id, NotificationType.HeroNew);
        }

        /// <summary>
        /// Prunes the seen list of a type to the keys of the given dictionary, but only when the
        /// type currently has pending ids; with nothing pending, seen is left as is.
        /// </summary>
        private void cleanObsoleteSeen(System.Collections.IDictionary dictionary, NotificationType type)
        {
            var current = notificationsForType(type);
            if (current.Count == 0)
            {
                return;
            }
            var actual = dictionary.keys();
            removeObsoleteSeen(new List<string>(actual), type);
        }

        #region save
        /// <summary>
        /// A save belonging to another player id is discarded, so one account never inherits
        /// another's notifications. Missing dictionaries are replaced with empty ones and the save
        /// is stamped with the current player id before conversion.
        /// </summary>
        private void loadSavedNotifications()
        {
            _saved = _gameModel.localLoad<NotificationSaves>(NotificationsSaveFile);

            if (_saved != null && _saved.playerId != _playerState.playerId)
            {
                _saved = null;
            }
            _saved = _saved ?? new NotificationSaves();
            _saved.list = _saved.list ?? new Dictionary<String, List<string>>();
            _saved.seen = _saved.seen ?? new Dictionary<String, List<string>>();

            _saved.playerId = _playerState.playerId;

            loadDictionary(_saved.list, out _list);
            loadDictionary(_saved.seen, out _seen);
        }

        /// <summary>
        /// Turns saved string keys back into notification types. Keys that do not parse are logged
        /// and skipped, permanent and don't-save types are dropped, and when two keys parse to the
        /// same type the later one wins.
        /// </summary>
        private void loadDictionary(Dictionary<string, List<string>> saved, out Dictionary<NotificationType, List<string>> list)
        {
            list = new Dictionary<NotificationType, List<string>>();
            foreach (var pair in saved)
            {
                NotificationType type;
                if (!Utils.tryParseEnum(pair.Key, out type))
                {
                    _log.LogErrorFormat(
                        LogTag,
                        "unknown notifications key '{0}' in save file",
                        pair.Key
                    );
                    continue;
                }
                if (this.PermanentNotifications.Contains(type) || this.DontSaveNotifications.Contains(type))
                {
                    continue;
                }
                if (list.ContainsKey(type))
                {
                    _log.LogErrorFormat(
                        LogTag,
                        "duplicate notifications key '{0}' in save file",
                        type
                    );
                    list[type] = pair.Value;
                    continue;
                }
                list.Add(type, pair.Value);
            }
        }

        /// <summary>
        /// Rebuilds the saved dictionaries from the current state and writes the file;
        /// `_saved.weekly_faction` and `playerId` are written as they stand.
        /// </summary>
        private void saveNotifications()
        {
            _log.Log(LogTag, "Saving notifications...");
            convertDictionary(_list, ref _saved.list);
            convertDictionary(_seen, ref _saved.seen);

            _gameModel.localSave(_saved, NotificationsSaveFile);
        }

        /// <summary>
        /// Builds a fresh string-keyed dictionary and assigns it through ref, skipping permanent,
        /// don't-save and empty types; the lists themselves are shared with the live state, not
        /// copied.
        /// </summary>
        private void convertDictionary(Dictionary<NotificationType, List<string>> list, ref Dictionary<String, List<string>> saved)
        {
            var result = new Dictionary<string, List<string>>();

            foreach (var pair in list)
            {
                var type = pair.Key;
                if (this.PermanentNotifications.Contains(type) || this.DontSaveNotifications.Contains(type))
                {
                    continue;
                }
                var notifications = pair.Value;
                if (notifications.Count == 0)
                {
                    continue;
                }
                result.Add(type.ToString(), notifications);
            }
            saved = result;
        }

        /// <summary>
        /// Shape of the JSON save file; `weekly_faction` holds the last weekly faction for which a
        /// notification was raised.
        /// </summary>
        private class NotificationSaves
        {
            public Dictionary<String, List<string>> list;
            public Dictionary<String, List<string>> seen;
            public String weekly_faction;
            public Int64 playerId;
        }
        #endregion
    }

    public static class GUINotificationAggregatorExtensions
    {
        /// <summary>
        /// Returns keys present in `after` but not in `before`. A null `before` yields all keys of
        /// `after`, and a null `after` yields an empty list. Example: before {a, b}, after {b, c}
        /// gives [c].
        /// </summary>
        public static List<string> newKeys(
            this Dictionary<String, object> before,
            Dictionary<String, object> after
        )
        {
            List<string> list = new List<string>();

            if (before == null)
            {
                if (after != null)
                {
                    list.AddRange(after.Keys);
                }
                return list;
            }

            if (after == null)
            {
                return list;
            }

            foreach (var pair in after)
            {
                String key = pair.Key;
                if (!before.ContainsKey(key))
                {
                    list.Add(key);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns values in `after` that are not in `before`, in the order of `after`. When
        /// `before` is null, `after` itself is returned, not a copy, or a new empty list if it is
        /// null too. Example: before [a], after [a, b] gives [b].
        /// </summary>
        public static List<string> newValues(this List<String> before, List<String> after)
        {
            if (before == null)
            {
                return after ?? new List<string>();
            }

            List<string> list = new List<string>();
            if (after == null)
            {
                return list;
            }
            foreach (var key in after)
            {
                if (!before.Contains(key))
                {
                    list.Add(key);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Base for server models that feed the aggregator; it passes the log and server to ServerModel
    /// and keeps the aggregator for subclasses.
    /// </summary>
    public abstract class GUINotificationProcessor: ServerModel
    {
        protected readonly ILog _log;
        protected IGUINotificationAggregator _guiNotificationAggregator;

        public GUINotificationProcessor(IGUINotificationAggregator guiNotificationAggregator, ILog log, IServer server): base(log, server)
        {
            _guiNotificationAggregator = guiNotificationAggregator;
            _log = log;
        }
    }
}
