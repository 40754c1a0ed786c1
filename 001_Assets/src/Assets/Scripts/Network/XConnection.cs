/*
 * Drives a session on top of INetworkClient: authenticate sends the login, the auth reply stores
 * the session id, and each SMBase message is serialized with a sequence number and kept in
 * _sentPackets. When the socket drops after login, connectionLost schedules up to three
 * reconnects, each 3000 ms apart. restore reports the number of the last data packet received, and
 * the restore reply resends whatever the server lacks. Incoming packets are parsed and routed
 * first by error flag, then by name, to the handlers or to onData. A failed login or a fatal error
 * flag blocks further reconnects, and a failed restore closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Core;
using Data.Server;
using Server.Algorithms;

namespace Server
{
    /// <summary>
    /// Соединение с одним сервером поверх INetworkClient: пакет - объект JSON, за ним нулевой байт.
    /// Клиент шлёт пакеты с полем "type": "auth" (вход), "restore" (возобновление сессии после обрыва),
    /// "ping" и "message" (сообщение SMBase под номером "number", его поля в "data").
    /// Сервер отвечает пакетами XPacket: "auth", "restore", "pong", ошибками ("error": true)
    /// и данными ("number", "data": {"cmd_id", "srv_time", "events"}).
    /// Отправленные сообщения хранятся в очереди, чтобы после возобновления сессии дослать то, что сервер не получил.
    /// </summary>
    public class XConnection
    {
        private const string LogTag = "XConnection";
        private const int SentPacketsQueueSize = 256;
        private const int ReconnectPauseTime = 3000; //ms
        /// <summary>
        /// connectionLost counts losses since the last successful login or restore; with 3, the
        /// fourth loss in a row ends the session.
        /// </summary>
        private const int MaxReconnectAttempts = 3;

        private const string PacketAuth = "auth";
        private const string PacketRestore = "restore";
        private const string PacketPing = "ping";
        private const string PacketPong = "pong";
        private const string PacketMessage = "message";

        private readonly ILog _log;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly IScheduler _scheduler;
        private readonly IJsonToDictionary _jsonToDictionary;
        private readonly INetworkClient _client;

        private readonly PacketsQueue _sentPackets = new PacketsQueue(SentPacketsQueueSize, 1);

        private ServerType _type;
        private string _host;
        private int _port;

        /// <summary>
        /// Session id from the auth reply; it is null before that and after closing, and
        /// connectionLost only reconnects while it is set.
        /// </summary>
        private string _session;
        private bool _authenticated;
        /// <summary>
        /// Set by a failed login or a fatal error packet; only connect clears it, closeSync does
        /// not.
        /// </summary>
        private bool _fatal;
        /// <summary>
        /// Number of the last data packet received, sent back by restore; it is zeroed on each
        /// login.
        /// </summary>
        private int _receivedNumber;
        private int _reconnectAttempts;
        private ISchedulerTask _reconnectTask;

        public XConnection(ISmartFactory<INetworkClient> networkClientFactory, ILog log, IEventDispatcher eventDispatcher,
            ITimer timer, IScheduler scheduler, IJsonToDictionary jsonToDictionary, Data.IArchiver archiver)
        {
            _log = log;
            _eventDispatcher = eventDispatcher;
            _scheduler = scheduler;
            _jsonToDictionary = jsonToDictionary;

            _client = (INetworkClient) networkClientFactory.create();
            _client.onConnected += onClientConnected;
            _client.onClosed += onClientClosed;
            _client.onConnectionError += onClientConnectionError;
            _client.onReceived += onClientReceived;
        }

        public event Action onConnected;
        public event Action onConnectionClosed;
        public event Action onReconnect;
        public event Action<Dictionary<string, object>> onData;
        public event Action<Dictionary<string, object>> onError;
        public event Action onAuthenticated;
        public event Action onReconnected;
        public event Action onPingAnswer;

        /// <summary>Соединение установлено и сервер принял вход</summary>
        public bool ready { get { return _client.isConnected && _authenticated; } }

        /// <summary>Сервер не закрыл соединение окончательно (фатальной ошибкой или отказом во входе)</summary>
        public bool isMayReconnect { get { return !_fatal; } }

        public bool connect(string host, int port, ServerType type)
        {
            // Cancels a pending reconnect and closes the old socket before state is reset, so a
            // scheduled reconnect cannot fire after the reset.
            stopReconnecting();
            _client.closeSync();

            _type = type;
            _host = host;
            _port = port;
            _session = null;
            _authenticated = false;
            _fatal = false;

            _log.LogFormat(LogTag, "[{0}] Connecting to {1}:{2}...", _type, host, port);
            _client.connect(host, port);
            // The result is always true; a failure arrives later through onConnectionClosed,
            // because the session was just cleared.
            return true;
        }

        public void closeSync()
        {
            // Unlike connect, this leaves _fatal as it is, so isMayReconnect still reports a
            // failed login afterwards.
            stopReconnecting();
            _session = null;
            _authenticated = false;
            _client.closeSync();
        }

        public void authenticate(string id, string authToken, object extra)
        {
            _log.LogFormat(LogTag, "[{0}] Authenticating...", _type);
            put(new Dictionary<string, object>
            {
                {"type", PacketAuth},
                {"id", id},
                {"token", authToken},
                {"extra", extra}
            });
        }

        public void restore()
        {
            _log.LogFormat(LogTag, "[{0}] Restoring session, received packets: {1}", _type, _receivedNumber);
            put(new Dictionary<string, object>
            {
                {"type", PacketRestore},
                {"session", _session},
                {"received", _receivedNumber}
            });
        }

        public void sendPing()
        {
            put(new Dictionary<string, object>
            {
                {"type", PacketPing}
            });
        }

        public void sendMessage(SMBase message)
        {
            // The number comes from nextPacketId and is fixed in the stored text, so a resend
            // after restore carries the same number.
            string raw = _jsonToDictionary.serialize(new Dictionary<string, object>
            {
                {"type", PacketMessage},
                {"number", _sentPackets.nextPacketId},
                {"data", messageFields(message)}
            });
            _sentPackets.enqueue(raw);

            // без соединения сообщение ждёт в очереди и уйдёт после возобновления сессии
            if (ready)
            {
                _client.send(Encoding.UTF8.GetBytes(raw));
            }
        }

        // Данные сообщения - его открытые поля (имя команды, номер запроса, аргументы)
        private static Dictionary<string, object> messageFields(SMBase message)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            foreach (FieldInfo field in message.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Every public instance field, including inherited ones, becomes a data entry
                // keyed by its field name.
                fields[field.Name] = field.GetValue(message);
            }
            return fields;
        }

        private void put(Dictionary<string, object> packet)
        {
            // Auth, restore and ping packets go out directly and are not kept for resending.
            _client.send(Encoding.UTF8.GetBytes(_jsonToDictionary.serialize(packet)));
        }

        private void onClientConnected(INetworkClient client)
        {
            _log.LogFormat(LogTag, "[{0}] Connected.", _type);
            if (onConnected != null) onConnected();
        }

        private void onClientConnectionError(INetworkClient client, string error)
        {
            _log.LogErrorFormat(LogTag, "[{0}] Connection error: {1}", _type, error);
            connectionLost();
        }

        private void onClientClosed(INetworkClient client)
        {
            _log.LogFormat(LogTag, "[{0}] Connection closed by server.", _type);
            connectionLost();
        }

        // Обрыв: сессию, в которую уже вошли, пробуем возобновить, иначе соединение закрыто.
        private void connectionLost()
        {
            // Set to false first, so sendMessage only queues while the connection is down.
            _authenticated = false;

            // Example: with a session and no fatal error, losses one to three each schedule a
            // reconnect after 3000 ms. The fourth loss finds _reconnectAttempts at 3, so it clears
            // the session and raises onConnectionClosed. A loss before login has no session and
            // closes at once.
            if (_session != null && !_fatal && _reconnectAttempts < MaxReconnectAttempts)
            {
                _reconnectAttempts++;
                if (onReconnect != null) onReconnect();
                _reconnectTask = _scheduler.schedule(ReconnectPauseTime, x =>
                {
                    _reconnectTask = null;
                    _log.LogFormat(LogTag, "[{0}] Reconnecting, attempt {1}...", _type, _reconnectAttempts);
                    // Only reopens the socket; the login state returns once a restore or auth
                    // reply arrives.
                    _client.connect(_host, _port);
                }, null);
                return;
            }

            _session = null;
            _reconnectAttempts = 0;
            if (onConnectionClosed != null) onConnectionClosed();
        }

        private void stopReconnecting()
        {
            if (_reconnectTask != null)
            {
                _scheduler.remove(_reconnectTask);
                _reconnectTask = null;
            }
            _reconnectAttempts = 0;
        }

        private void onClientReceived(INetworkClient client, byte[] bytes)
        {
            string raw = Encoding.UTF8.GetString(bytes);
            Dictionary<string, object> json;
            try
            {
                json = _jsonToDictionary.parse(raw);
            }
            catch (Exception e)
            {
                _log.LogErrorFormat(LogTag, "[{0}] Bad packet '{1}': {2}", _type, raw, e.Message);
                return;
            }

            if (json == null)
            {
                _log.LogErrorFormat(LogTag, "[{0}] Bad packet '{1}'", _type, raw);
                return;
            }

            XPacket packet = new XPacket
            {
                raw = raw,
                data = packetValue<Dictionary<string, object>>(json, "data", null),
                number = Convert.ToInt32(packetValue<object>(json, "number", 0)),
                name = packetValue<string>(json, "name", null),
                error = packetValue(json, "error", false),
                descr = packetValue<string>(json, "descr", null),
                fatal = packetValue(json, "fatal", false)
            };

            // The error flag is checked before the name, so an error reply named auth or restore
            // goes to processError.
            if (packet.error)
            {
                processError(packet);
            }
            else if (packet.name == PacketAuth)
            {
                processAuthentication(packet);
            }
            else if (packet.name == PacketRestore)
            {
                processRestore(packet);
            }
            else if (packet.name == PacketPong)
            {
                if (onPingAnswer != null) onPingAnswer();
            }
            else
            {
                // Packets without a positive number leave the received count unchanged but still
                // deliver their data.
                if (packet.number > 0)
                {
                    _receivedNumber = packet.number;
                }

                if (packet.data != null && onData != null) onData(packet.data);
            }
        }

        private void processAuthentication(XPacket packet)
        {
            // A reply without data or without a session leaves _session null, so a later loss is
            // not retried.
            _session = packet.data != null ? packetValue<string>(packet.data, "session", null) : null;
            _authenticated = true;
            _receivedNumber = 0;
            _reconnectAttempts = 0;
            // The queue is reset with 1, the same starting number as in its constructor.
            _sentPackets.reset(1);

            _log.LogFormat(LogTag, "[{0}] Authenticated, session: {1}", _type, _session);
            if (onAuthenticated != null) onAuthenticated();
        }

        // Сервер сообщает номер последнего полученного им сообщения; остальные досылаются.
        private void processRestore(XPacket packet)
        {
            int received = packet.data != null ? Convert.ToInt32(packetValue<object>(packet.data, "received", 0)) : 0;
            // Example: the server reports 5, so packet 6 onward is resent; if packet 6 can no
            // longer be supplied, the session is closed.
            int next = received + 1;

            if (!_sentPackets.havePacketsFrom(next))
            {
                _log.LogErrorFormat(LogTag, "[{0}] Can't restore: packet {1} is lost.", _type, next);
                closeLost();
                return;
            }

            // The remaining texts are drained, the queue is reset to start at next, and each text
            // is queued again and resent in order, keeping its original number.
            _sentPackets.cropPacketsUntil(next);
            List<string> notDelivered = new List<string>();
            while (!_sentPackets.empty)
            {
                notDelivered.Add(_sentPackets.dequeue());
            }
            _sentPackets.reset(next);

            // Marked authenticated before resending, because the restore reply counts as a login;
            // pending retries also reset to 0.
            _authenticated = true;
            _reconnectAttempts = 0;
            foreach (string raw in notDelivered)
            {
                _sentPackets.enqueue(raw);
                _client.send(Encoding.UTF8.GetBytes(raw));
            }

            _log.LogFormat(LogTag, "[{0}] Session restored, packets sent again: {1}", _type, notDelivered.Count);
            if (onReconnected != null) onReconnected();
            _eventDispatcher.executeEvent(XEvent.ConnectionRestored, _type);
        }

        private void processError(XPacket packet)
        {
            _log.LogErrorFormat(LogTag, "[{0}] Server error '{1}': {2}", _type, packet.name, packet.descr);

            if (packet.name == PacketAuth)
            {
                // _fatal is set before closeSync, so isMayReconnect reports false; closeSync also
                // clears the session, so no reconnect follows.
                _fatal = true;
                closeSync();
                _eventDispatcher.executeEvent(XEvent.AuthenticationFailed, packet);
                return;
            }

            if (packet.name == PacketRestore)
            {
                // A rejected restore ends the session the same way a lost packet does.
                closeLost();
                return;
            }

            // A fatal error only blocks future reconnects; the connection itself stays open here.
            if (packet.fatal)
            {
                _fatal = true;
            }

            _eventDispatcher.executeEvent(XEvent.ServerError, packet);
            if (packet.data != null && onError != null) onError(packet.data);
        }

        private static T packetValue<T>(Dictionary<string, object> json, string key, T @default)
        {
            object value;
            return json.TryGetValue(key, out value) && value is T ? (T) value : @default;
        }

        // Сессия не возобновилась: соединение закрыто
        private void closeLost()
        {
            // closeSync raises no close event of its own, so onConnectionClosed is raised here.
            closeSync();
            if (onConnectionClosed != null) onConnectionClosed();
        }
    }
}
