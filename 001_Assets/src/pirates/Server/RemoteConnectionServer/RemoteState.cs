/*
 * Keeps a TCP link to a remote control host: it connects, sends an auth packet with the device id
 * and pings on a repeating timer. Incoming packets are decoded as UTF-8 JSON and routed by their
 * "cmd" field to the message router. While active, a closed link or a connection error schedules a
 * reconnect after three seconds. shutdown clears active, stops the timer and router and detaches
 * the handlers before closing.
 */
using System.Collections.Generic;
using System.Text;
using Platform;

namespace Server
{
    public partial class RemoteState : IRemoteState
    {
        private const string LogTag = "RemoteState";
        /// <summary>
        /// Used when the address passed to connect has no ":port" part.
        /// </summary>
        private const int DefaultPort = 8081;
        /// <summary>
        /// Serves both as the ping interval and as the delay before a reconnect attempt.
        /// </summary>
        private const int reconnectTimeoutMs = 3000;

        private INetworkClient _client;
        private IScheduler _scheduler;
        private ITimer _timer;
        private IPlatformStuff _platform;
        private IJsonToDictionary _jsonParser; 
        protected ILog _log;

        private string _host;
        private int _port;
        /// <summary>
        /// Cleared only by shutdown, after which close and error events no longer trigger
        /// reconnects.
        /// </summary>
        private bool active = true;

        private ITimerTask _pingTimer;

        private ServerMessageRouter<ServerMessageHandler> _messageRouter;

        public RemoteState(ITimer timer, IScheduler scheduler, IHomeThreadHelper homeThread, IPlatformStuff platformStuff, ILog log, IJsonToDictionary jsonParser)
        {
            _timer = timer;
            _scheduler = scheduler;
            _platform = platformStuff;
            _log = log;
            _jsonParser = jsonParser;

            _messageRouter = new ServerMessageRouter<ServerMessageHandler>(log, this, LogTag, true);

            _client = new TcpClientZE(homeThread);
            _client.onClosed += onClientClosedHandler;
            _client.onConnected += onClientConnectedHandler;
            _client.onConnectionError += onClientConnectionErrorHandler;
            _client.onReceived += onClientReceivedHandler;
        }

        /// <summary>
        /// active is cleared first so that a close raised by closeSync does not schedule a
        /// reconnect.
        /// </summary>
        public void shutdown()
        {
            active = false;
            if (_pingTimer != null)
            {
                _pingTimer.suspend();
                _pingTimer = null;
            }
            _messageRouter.shutdown();
            _client.onClosed -= onClientClosedHandler;
            _client.onConnected -= onClientConnectedHandler;
            _client.onConnectionError -= onClientConnectionErrorHandler;
            _client.onReceived -= onClientReceivedHandler;
            _client.closeSync();
        }

        public void connect(string hostWithPort)
        {
            // Splits at the first colon only: "host:9000" gives port 9000, and "host" keeps 8081.
            // If the part after the colon is not a number, TryParse leaves port at 0.
            string[] a = hostWithPort.Split(new[] {':'}, 2);
            string host = a[0];
            int port = DefaultPort;
            if (a.Length == 2)
            {
                int.TryParse(a[1], out port);
            }

            connect(host, port);
        }

        public void connect(string host, int port)
        {
            // Host and port are stored so that reconnect can reuse them.
            _host = host;
            _port = port;
            _log.LogFormat(LogTag, "Connecting to {0}:{1}", host, port);
            _client.connect(_host, _port);
        }

        private void onClientConnectedHandler(INetworkClient client)
        {
            _log.Log(LogTag, "Connected.");
            // A new repeating ping timer is created for each connection, including reconnections,
            // and it is suspended when the link closes.
            _pingTimer = _timer.create(reconnectTimeoutMs, true, x => { sendPing(); });
            // Authentication is the first packet sent on every connect.
            sendAuth(_platform.getDeviceId());
        }

        private void onClientClosedHandler(INetworkClient client)
        {
            if (_pingTimer != null)
            {
                _pingTimer.suspend();
                _pingTimer = null;
            }

            if (active)
            {
                _log.Log(LogTag, "Connection closed!");
                reconnect();
            }
        }

        /// <summary>
        /// Errors while active lead to the same delayed reconnect as a close.
        /// </summary>
        private void onClientConnectionErrorHandler(INetworkClient client, string error)
        {
            if (active) //For normal quit without this logs error when we close unity editor
            {
                _log.Log(LogTag, "Connection error!");
                reconnect();
            }
        }

        private void onClientReceivedHandler(INetworkClient client, byte[] bytes)
        {
            // Each received buffer is parsed as one whole JSON document; buffers without a "cmd"
            // key are dropped without a log.
            string data = Encoding.UTF8.GetString(bytes);
            Dictionary<string, object> packet = _jsonParser.parse(data);

            if (packet == null)
            {
                _log.LogError(LogTag, "Can't parse incomming data!");
                return;
            }

            if (!packet.ContainsKey("cmd")) return;

            string command = (string)packet["cmd"];

            _messageRouter.routeMessage(command, packet);
        }

        /// <summary>
        /// One-shot attempt after the delay. It is skipped if the client is already connected, and
        /// a failed attempt raises an error that schedules the next one.
        /// </summary>
        private void reconnect()
        {
            _scheduler.schedule(reconnectTimeoutMs, x =>
            {
                if (!_client.isConnected)
                {
                    _log.Log(LogTag, "Reconnecting...");
                    _client.connect(_host, _port);
                }
            }, null);
        }

        protected void put(Dictionary<string, object> data)
        {
            put(_jsonParser.serialize(data, true));
        }

        protected void put(string data)
        {
            // Sends the UTF-8 bytes as given; no framing or delimiter is added here.
            _client.send(Encoding.UTF8.GetBytes(data));
        }

        private void sendPing()
        {
            var packet = new Dictionary<string, object>
            {
                {"cmd", "ping"}
            };

            put(packet);
        }

        private void sendAuth(string id)
        {
            var packet = new Dictionary<string, object>
            {
                {"cmd", "auth"},
                {"deviceId", id}
            };

            put(packet);
        }
    }
}
