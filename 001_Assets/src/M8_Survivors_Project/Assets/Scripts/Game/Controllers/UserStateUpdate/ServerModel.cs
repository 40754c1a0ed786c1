/*
 * The constructor hooks three server events, and Dispose unhooks them. For each message, the
 * onBeforeData handler passes the changed parts of the player state to the before callbacks. The
 * onData handler then routes the message by command, routes each changed registered path to the
 * user-state handlers, and hands after callbacks their parts, either at once or queued in
 * _transaction. The onDispatched handler then flushes that queue. Tracks are kept in _stateTracks
 * keyed by path, and every track on a path receives the same extracted part.
 */
using System;
using System.Collections.Generic;
using Common;
using Server;

namespace Game
{
    /// <summary>
    /// База моделей, которые получают события сервера.
    /// Методы с [ServerMessageHandler("имя")] вызываются на событие с этим именем ("default" - на любое другое),
    /// методы с [UserStateHandler("путь")] - когда событие меняет состояние игрока по этому пути (им передаётся изменённая часть).
    /// stateChangeTrack подписывает на изменение пути: before - до применения изменения, after - после.
    /// С useTransactions изменения копятся и отдаются один раз после разбора всего пакета сервера.
    /// </summary>
    public abstract class ServerModel : IServerModel, IDisposable
    {
        private const string LogTag = "ServerModel";

        /// <summary>
        /// One subscription. Either callback may be null, and cancelling it requires both
        /// references to match.
        /// </summary>
        private class StateTrack
        {
            public Action<string, Dictionary<string, object>> before;
            public Action<string, Dictionary<string, object>> after;
        }

        /// <summary>
        /// A queued after call, holding the command and state it would have received immediately.
        /// </summary>
        private class StateChange
        {
            public Action<string, Dictionary<string, object>> listener;
            public string command;
            public Dictionary<string, object> state;
        }

        protected ILog _log;
        protected IServer _server;
        protected readonly bool _persistent;
        protected readonly bool _useTransactions;

        /// <summary>
        /// This router is keyed by command name and gets whole messages. The second router is keyed
        /// by state path and gets only the changed part for that path.
        /// </summary>
        private readonly ServerMessageRouter<ServerMessageHandler> _messageRouter;
        private readonly ServerMessageRouter<UserStateHandlerAttribute> _userStateRouter;
        private readonly Dictionary<string, List<StateTrack>> _stateTracks = new Dictionary<string, List<StateTrack>>();
        private readonly List<StateChange> _transaction = new List<StateChange>();
        private bool _disposed;

        protected ServerModel(ILog log, IServer server, bool persistent = false, bool useTransactions = false)
        {
            _log = log;
            _server = server;
            _persistent = persistent;
            _useTransactions = useTransactions;

            _messageRouter = new ServerMessageRouter<ServerMessageHandler>(log, this, GetType().Name);
            _userStateRouter = new ServerMessageRouter<UserStateHandlerAttribute>(log, this, GetType().Name);

            // These handlers keep the model referenced by the server until Dispose removes them.
            _server.onBeforeData += onBeforeServerData;
            _server.onData += onServerData;
            _server.onDispatched += onServerDispatched;
        }

        /// <summary>Событие сервера меняет состояние игрока: ещё не разобрано</summary>
        public event Action<Dictionary<string, object>> onBeforeStateChanged;

        /// <summary>Событие сервера, изменившее состояние игрока, разобрано</summary>
        public event Action<Dictionary<string, object>> onAfterStateChanged;

        public virtual void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            _server.onBeforeData -= onBeforeServerData;
            _server.onData -= onServerData;
            _server.onDispatched -= onServerDispatched;
            // Any queued changes not yet flushed are dropped without being delivered.
            _stateTracks.Clear();
            _transaction.Clear();
        }

        protected void stateChangeTrack(string path, Action<string, Dictionary<string, object>> after)
        {
            stateChangeTrack(path, null, after);
        }

        protected void stateChangeTrack(string path, Action<string, Dictionary<string, object>> before, Action<string, Dictionary<string, object>> after)
        {
            List<StateTrack> tracks;
            if (!_stateTracks.TryGetValue(path, out tracks))
            {
                tracks = new List<StateTrack>();
                _stateTracks.Add(path, tracks);
            }

            // There is no duplicate check, so adding the same pair twice delivers each change
            // twice.
            tracks.Add(new StateTrack { before = before, after = after });
        }

        protected void stateChangeTrackCancel(string path, Action<string, Dictionary<string, object>> after)
        {
            stateChangeTrackCancel(path, null, after);
        }

        protected void stateChangeTrackCancel(string path, Action<string, Dictionary<string, object>> before, Action<string, Dictionary<string, object>> after)
        {
            List<StateTrack> tracks;
            if (!_stateTracks.TryGetValue(path, out tracks))
            {
                return;
            }

            // Removes every track whose two callbacks are both delegate-equal to the given ones.
            // The two-argument overload therefore cancels only tracks registered with a null
            // before.
            tracks.RemoveAll(track => track.before == before && track.after == after);
            if (tracks.Count == 0)
            {
                // An emptied path is removed so changedTracks stops extracting it.
                _stateTracks.Remove(path);
            }
        }

        private void onBeforeServerData(string command, Dictionary<string, object> message)
        {
            Dictionary<string, object> user = message.getUserFromEvent();
            // Messages with no player part reach neither onBeforeStateChanged nor any before
            // callback.
            if (user == null)
            {
                return;
            }

            if (onBeforeStateChanged != null)
            {
                onBeforeStateChanged(message);
            }

            foreach (var change in changedTracks(user))
            {
                if (change.Key.before != null)
                {
                    change.Key.before(command, change.Value);
                }
            }
        }

        private void onServerData(string command, Dictionary<string, object> message)
        {
            // Command routing runs for every message, including messages without a player part.
            _messageRouter.routeMessage(command, message);

            Dictionary<string, object> user = message.getUserFromEvent();
            if (user == null)
            {
                return;
            }

            // Loops over a copy of the registered paths, so registrations that change during
            // handler calls cannot break the loop.
            foreach (string path in new List<string>(_userStateRouter.registeredRouts))
            {
                Dictionary<string, object> state = changedPart(user, path);
                if (state != null)
                {
                    _userStateRouter.routeMessage(path, state);
                }
            }

            // changedTracks is computed again here, so a track added by a before callback or by a
            // handler still gets this message's after call.
            foreach (var change in changedTracks(user))
            {
                if (change.Key.after == null)
                {
                    continue;
                }

                if (_useTransactions)
                {
                    _transaction.Add(new StateChange { listener = change.Key.after, command = command, state = change.Value });
                }
                else
                {
                    change.Key.after(command, change.Value);
                }
            }

            // With transactions, this event fires before the queued after calls, which wait for
            // onServerDispatched.
            if (onAfterStateChanged != null)
            {
                onAfterStateChanged(message);
            }
        }

        private void onServerDispatched()
        {
            if (_transaction.Count == 0)
            {
                return;
            }

            // один вызов на подписчика: с последним изменением за пакет
            var delivered = new HashSet<Action<string, Dictionary<string, object>>>();
            // The queue is copied and cleared before any call. Changes queued by a listener during
            // the flush therefore leave this loop alone and wait for the next dispatch.
            var changes = new List<StateChange>(_transaction);
            _transaction.Clear();
            // Walking backwards with the set gives each listener only its last queued change. For
            // the queue [A c1, B c3, A c2], A gets c2, then B gets c3, and c1 is skipped.
            // Delegate-equal listeners count as one.
            for (int i = changes.Count - 1; i >= 0; --i)
            {
                if (delivered.Add(changes[i].listener))
                {
                    changes[i].listener(changes[i].command, changes[i].state);
                }
            }
        }

        // Подписки, чьи пути есть в изменении состояния игрока, и изменённые по этим путям части
        private List<KeyValuePair<StateTrack, Dictionary<string, object>>> changedTracks(Dictionary<string, object> user)
        {
            // Each path's part is extracted once, and the same dictionary instance goes to every
            // track on that path.
            var result = new List<KeyValuePair<StateTrack, Dictionary<string, object>>>();
            foreach (var tracks in _stateTracks)
            {
                Dictionary<string, object> state = changedPart(user, tracks.Key);
                if (state == null)
                {
                    continue;
                }

                foreach (StateTrack track in tracks.Value)
                {
                    result.Add(new KeyValuePair<StateTrack, Dictionary<string, object>>(track, state));
                }
            }
            return result;
        }

        // Часть изменения по пути (команды слияния в именах не учитываются); значение не-словарь отдаётся под своим именем
        private static Dictionary<string, object> changedPart(Dictionary<string, object> user, string path)
        {
            object state = user.firstByPath(path);
            if (state == null)
            {
                return null;
            }

            // A dictionary value is returned as is, and a missing value gives null and no call.
            // Example: path "hero.gold" holding 50 yields {"gold": 50}. For a path without a dot,
            // LastIndexOf returns -1, so the whole path becomes the key.
            return state as Dictionary<string, object>
                ?? new Dictionary<string, object> { { path.Substring(path.LastIndexOf('.') + 1), state } };
        }
    }
}
