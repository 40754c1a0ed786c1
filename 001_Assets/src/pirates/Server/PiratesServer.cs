/*
 * Runs one game-server connection: it asks the lobby over HTTP for this server type's host and
 * ports, probes the ports, connects through XConnection and authenticates with the token given to
 * init. Outgoing messages get increasing cmd ids, and those sent with a callback are recorded in a
 * router keyed by cmd id or, for answer-by-name messages, by message name. Incoming payloads are
 * matched back to that router, and their events are passed to subscribers on the home thread. When
 * the connection closes, every pending callback receives a disconnected error.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Common;
using Core;
using Data.Server;
using Game;
using Game.Stat;
using Random = System.Random;

namespace Server
{
    public class PiratesServer
    {
        /// <summary>
        /// Used as the tag for every log line from this class; SubTag is added to the text to tell
        /// server types apart.
        /// </summary>
        private const string LogTag = "PiratesServer";
        private const string ServerMessageParseError = "Bad answer from server!";
        public const string ServerErrorDisconnected = "disconnected";
        private const string Signature = "mobile-2395";
        /// <summary>
        /// Milliseconds after which a command that has not been answered is reported as slow.
        /// </summary>
        private const int SLOW_RESPONSE_TIMEOUT = 2000;
        
        public readonly ServerType type;
        public readonly string SubTag;
        public readonly bool isMainServer;
        
        private readonly ISettings _settings;
        private readonly IAsyncHttpClient _httpClient;
        private readonly ILog _log;
        private readonly IUserIdentification _userIdentification;
        private readonly IJsonToDictionary _jsonToDictionary;
        private readonly IHomeThreadHelper _homeThread;
        private readonly IScheduler _scheduler;
        private readonly IServerTime _serverTime;

        private FrontServerParameters _connectionParameters;

        /// <summary>
        /// Created once in the constructor and kept for the life of the object; every handler
        /// attached here is detached again in shutdown.
        /// </summary>
        private readonly XConnection _connection;

        /// <summary>
        /// Starts at 1 and is reset by connect, so no message is given cmd id 0, which
        /// processServerData treats as "no id".
        /// </summary>
        private int _clientMessageCounter = 1;

        /// <summary>
        /// Must be set through init before connect, or connectCoroutine fails with
        /// AuthenticationFailed.
        /// </summary>
        private string _authToken;
        
        /// <summary>
        /// Pending answers, keyed by a boxed int cmd id or by a message name string; connect
        /// replaces it with a new empty dictionary.
        /// </summary>
        private Dictionary<object, MessageTask> _eventsRouter;

        /// <summary>
        /// Set by the XConnection reconnect event and read once by onXConnectionDone to choose
        /// restore over a full authentication.
        /// </summary>
        private bool _reconnecting;
        
        public PiratesServer(IEventDispatcher eventDispatcher, ISettings settings,
            IAsyncHttpClient httpClient, ILog log, ITimer timer, IScheduler scheduler, IJsonToDictionary jsonToDictionary, 
            ISmartFactory<INetworkClient> networkClientFactory, IUserIdentification userIdentification, Data.IArchiver archiver,
            IHomeThreadHelper homeThread, IServerTime serverTime, ServerType type, bool isMain)
        {
            _settings = settings;
            _httpClient = httpClient;
            _log = log;
            _userIdentification = userIdentification;
            _jsonToDictionary = jsonToDictionary;
            _homeThread = homeThread;
            _scheduler = scheduler;
            _serverTime = serverTime;
            
            isMainServer = isMain;
            this.type = type;
            SubTag = string.Format("[{0}]", type);
            
            _connection = new XConnection(networkClientFactory, log, eventDispatcher, timer, scheduler, jsonToDictionary, archiver);
            _connection.onConnected += onXConnectionDone;
            _connection.onConnectionClosed += onXConnectionClosed;
            _connection.onReconnect += onXConnectionReconnect;
            _connection.onData += onXConnectionData;
            _connection.onError += onXConnectionError;
            _connection.onAuthenticated += onConnectionAuthenticated;
            _connection.onReconnected += onConnectionReconnected;
            _connection.onPingAnswer += onPingAnswer;
        }

        /// <summary>
        /// One pending request: the message, the wrapped answer callback and the time it was sent.
        /// </summary>
        private class MessageTask
        {
            public DateTime time;
            public Action<ServerAnswer> callback;
            public Data.Server.SMBase message;

            public bool filterResponse;
        }
        
        public bool active { get { return _connection != null && _connection.ready; } }

        /// <summary>
        /// With no connection object present, reconnecting is reported as allowed.
        /// </summary>
        public bool isMayReconnect { get { return _connection == null || _connection.isMayReconnect; }}
        
        public void init(string authToken)
        {
            _authToken = authToken;
        }
        
        /// <summary>
        /// Handlers are detached before closeSync, so events raised from then on no longer reach
        /// this object.
        /// </summary>
        public void shutdown()
        {
            _log.Log(LogTag, SubTag + " Shutdown.");
            _connection.onConnected -= onXConnectionDone;
            _connection.onConnectionClosed -= onXConnectionClosed;
            _connection.onReconnect -= onXConnectionReconnect;
            _connection.onData -= onXConnectionData;
            _connection.onError -= onXConnectionError;
            _connection.onAuthenticated -= onConnectionAuthenticated;
            _connection.onReconnected -= onConnectionReconnected;
            _connection.onPingAnswer -= onPingAnswer;
            _connection.closeSync();
        }

        public void connect(Action onDone)
        {
            // Pending callbacks from an earlier session are dropped, and numbering starts again at
            // 1.
            _eventsRouter = new Dictionary<object, MessageTask>();
            _clientMessageCounter = 1;
            // onDone runs when connectCoroutine finishes, which on success is after the connection
            // reports ready.
            _homeThread.executeCoroutine(connectCoroutine(), onDone);
        }

        private System.Collections.IEnumerator connectCoroutine()
        {
            // The lobby is asked only once; later connects reuse the host and ports that
            // lobbyAnswer cached.
            if (_connectionParameters == null)
            {
                _log.Log(LogTag, SubTag + " Requesting for server address...");
                InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_xinfo,
                    "status/pd", "rqst");
                    
                // lobbyAnswer, set as this request's callback, is what fills
                // _connectionParameters.
                AsyncHttpRequest lobbyRequest = makeConnectToLobbyRequest();
                yield return _httpClient.sendAsync(lobbyRequest);
            }

            // Gives up if the lobby gave no usable parameters or if init was never called with a
            // token.
            if (_connectionParameters == null || string.IsNullOrEmpty(_authToken))
            {
                InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_xinfo,
                    "status/pd", "fail", "error/s", "WEB: not authorized!");
                _log.LogError(LogTag, SubTag + " WEB: not authorized!");
                if (onError != null) onError("XConnection.AuthenticationFailed", this);
                yield break;
            }

            _log.Log(LogTag, SubTag + " WEB: authenticated.");

            string host = _connectionParameters.host;
            List<int> ports = _connectionParameters.port;
            
            bool connectSuccess = false;
            // Ports are tried in lobby order, and the first port that passes both the probe and
            // the real connect wins; each failed port is reported to the init statistics.
            for (int a = 0; a < ports.Count; a++)
            {
                if (checkPort(host, ports[a]) && _connection.connect(host, ports[a], type)) 
                {
                    connectSuccess = true;
                    break;
                }
                
                InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_port_check,
                    "status/pd", "fail", "error/s", "Port: "+ports[a]);
            }

            if (!connectSuccess && onError != null)
                onError("PiratesServer.ConnectionError", this);

            // Yields one frame at a time until XConnection reports ready, which follows
            // authentication or restore.
            while (!_connection.ready)
            {
                yield return null; 
            }
        }

        /// <summary>
        /// Probes the port with a throwaway TCP connect, first over IPv4 and then over IPv6 if IPv4
        /// throws a SocketException. The socket is closed on every path, so the real connection is
        /// made separately by XConnection.
        /// </summary>
        private bool checkPort(string host, int port)
        {
            Socket s = new Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                System.Net.Sockets.SocketType.Stream,
                System.Net.Sockets.ProtocolType.Tcp);

            try
            {
                s.Connect(host, port);
            }
            catch (SocketException)
            {
                s.Close();
                try
                {
                    s = new Socket(System.Net.Sockets.AddressFamily.InterNetworkV6,
                        System.Net.Sockets.SocketType.Stream,
                        System.Net.Sockets.ProtocolType.Tcp);
                    s.Connect(host, port);
                }
                catch (Exception)
                {
                    s.Close();
                    s = null;
                    return false;
                }
            }
            catch (Exception)
            {
                s.Close();
                s = null;
                return false;
            }
            s.Close();
            s = null;
            return true;
        }

        /// <summary>
        /// Unlike shutdown, the handlers stay attached, so close events still reach this object.
        /// </summary>
        public void close()
        {
            _connection.closeSync();
        }

        /// <summary>
        /// Fire-and-forget: no router entry is made, so an answer is not matched to a callback,
        /// though its events still reach onData.
        /// </summary>
        public void sendMessage(Data.Server.SMBase message)
        {
            message.cmd_id = _clientMessageCounter++;
            _connection.sendMessage(message);
        }
            
        /// <summary>
        /// The returned instruction is signalled by any answer, including error and disconnect
        /// answers.
        /// </summary>
        public ICoroutineInstruction sendMessageWait(Data.Server.SMBase message)
        {
            WaitForSignal state = new WaitForSignal();
            sendMessage(message, x =>
            {
                state.signal();
            });
            return state;
        }
        
        /// <summary>
        /// Wraps answerReceiver so that a slow command is reported and its recovery reported again.
        /// The entry is keyed before the counter advances: with the counter at 7, the key is 7,
        /// cmd_id is 7 and the counter becomes 8, so a reply carrying cmd_id 7 finds it.
        /// </summary>
        public void sendMessage(Data.Server.SMBase message, Action<ServerAnswer> answerReceiver, bool filterResponse = false, bool checkSlowConnection=true)
        {
            bool goodConnection = true;
            ISchedulerTask task = null;
            if(checkSlowConnection){
                // One-shot timer: if no answer comes within 2000 ms, it reports the command as
                // slow and marks goodConnection false.
                task = _scheduler.schedule(SLOW_RESPONSE_TIMEOUT, x =>
                {
                    _log.LogFormat(LogTag, SubTag + " Slow command: {0}", message.name);
                    goodConnection = false;
                    if(connectionStateCallback != null){
                        connectionStateCallback(false, message.name);      //first param now = false if connection slow
                    }
                }, null);
            }

            Action<ServerAnswer> answerReceiverCustom = answer =>
            {
                // Cancels the slow timer; if the answer comes first, no slow report is made.
                if(task != null){
                    _scheduler.remove(task);
                }
                // Recovery is reported only if a slow report was already sent for this command.
                if(!goodConnection){
                    if(connectionStateCallback != null){
                        connectionStateCallback(true, message.name);   //first param now = true if connection NORMAL
                    }
                }
                answerReceiver(answer);
            };

            MessageTask mt = new MessageTask
            {
                message = message,
                callback = answerReceiverCustom,
                time = DateTime.Now,
                filterResponse = filterResponse
            };

            // Dictionary.Add throws if an answer-by-name message with the same name, or the same
            // cmd id, is still pending.
            if (message.answerByName)
                _eventsRouter.Add(message.name, mt);
            else
                _eventsRouter.Add(_clientMessageCounter, mt);

            message.cmd_id = _clientMessageCounter++;
            _connection.sendMessage(message);
        }

        public event System.Action<bool, string> connectionStateCallback;

        public void sendMessage(Data.Server.SMBase message, Action<string, Dictionary<string, object>> target, Action<string> onServerError, bool filterResponse = false)
        {
            // When not ready, the error is reported at once and nothing is sent or recorded.
            if (!_connection.ready)
            {
                onServerError(ServerErrorDisconnected);
                return;
            }

            sendMessage(message, answer =>
            {
                // Error answers come from payloads without events, from disconnects, or from the
                // server error path.
                if (answer.error)
                {
                    onServerError(answer.errorType);
                    return;
                }
                // Every event must be a dictionary with a name and user data; the first event that
                // fails stops processing of the rest and reports one parse error.
                foreach (var element in answer.eventList)
                {
                    var data = element as Dictionary<string, object>;
                    if (data == null)
                    {
                        _log.LogError(LogTag, SubTag + " " + ServerMessageParseError);
                        onServerError(ServerMessageParseError);
                        return;
                    }
                        
                    string name;
                    if (!ObjectUtils.tryGetValue(data, "name", out name))
                    {
                        _log.LogError(LogTag, SubTag + " " + ServerMessageParseError);
                        onServerError(ServerMessageParseError);
                        return;
                    }

                    var userData = ServerMessageUtility.getUserFromEvent(data);
                    if (userData == null)
                    {
                        _log.LogError(LogTag, SubTag + " " + ServerMessageParseError);
                        onServerError(ServerMessageParseError);
                        return;
                    }

                    // With filterResponse set, only events named like the sent message reach
                    // target; the others are skipped without error.
                    if (!filterResponse || (filterResponse && name == message.name))
                        target(name, userData);
                }
            }, filterResponse);
        }

        /// <summary>
        /// onSlow runs once if no answer arrives within SLOW_RESPONSE_TIMEOUT, and onDone runs on
        /// any answer. The inner sendMessage also runs its own slow check, which goes to
        /// connectionStateCallback.
        /// </summary>
        public void sendImportantMessage(Data.Server.SMBase message, Action onSlow, Action onDone)
        {
            ISchedulerTask task = _scheduler.schedule(SLOW_RESPONSE_TIMEOUT, _ =>
            {
                if (onSlow != null)
                    onSlow();
            }, null);

            sendMessage(message, x =>
            {
                _scheduler.remove(task);
                if (onDone != null)
                    onDone();
            });
        }

        /// <summary>
        /// Uses an empty callback so the message is still recorded and its answer awaited, which
        /// also turns on the slow-connection report.
        /// </summary>
        public void sendImportantMessage(Data.Server.SMBase message)
        {
            sendMessage(message, x => { });
        }

        public void sendPing()
        {
            _connection.sendPing();
        }

        private void processServerData(Dictionary<string, object> serverData)
        {
            object serverTime;
            // Only the main server updates the shared server clock.
            if (isMainServer && serverData.TryGetValue("srv_time", out serverTime))
                _serverTime.updateKnownServerTime(Convert.ToInt64(serverTime));

            MessageTask messageTask = null;
            
            object json_cmd_id;
            object id = null;
            
            // A missing cmd_id or a cmd_id of 0 means the payload is not a reply to a numbered
            // request.
            if (serverData.TryGetValue("cmd_id", out json_cmd_id) && Convert.ToInt32(json_cmd_id) != 0)
            {
                id = Convert.ToInt32(json_cmd_id);
                _eventsRouter.TryGetValue(id, out messageTask);
            }
            
            object eventsData;
            // A payload without events is taken as an error reply: the matching task gets an error
            // answer whose type is the payload's "type", if present. Unmatched payloads of this
            // kind are ignored.
            if (!serverData.TryGetValue("events", out eventsData))
            {
                if (messageTask != null)
                {
                    string type = null;
                    ObjectUtils.tryGetValue(serverData, "type", out type);
                    messageTask.callback(new ServerAnswer(null, true, type));
                    _eventsRouter.Remove(id);
                }
                
                return;
            }

            var eventsList = (List<object>)eventsData;
            // For each non-ping event, all onBeforeData calls are queued on the home thread before
            // any onData call for the same payload.
            if (onBeforeData != null)
            {
                for (int i = 0, count = eventsList.Count; i < count; ++i)
                {
                    var message = eventsList[i] as Dictionary<string, object>;
                    var command = ServerMessageUtility.getCommandFromEvent(message);
                    if (command == "ping") continue;

                    _homeThread.execute(_ =>
                    {
                        onBeforeData(command, message);
                    });

                }
            }

            if (onData != null)
            {
                for (int i = 0, count = eventsList.Count; i < count; ++i)
                {
                    var message = eventsList[i] as Dictionary<string, object>;
                    var command = ServerMessageUtility.getCommandFromEvent(message);
                    if (command == "ping") continue;

                    _homeThread.execute(_ =>
                    {
                        onData(command, message);
                    });
                }
            }

            // The router entry is removed at once, while the callback runs later on the home
            // thread, after the queued data events.
            if (messageTask != null)
            {
                _homeThread.execute(_ =>
                {
                    messageTask.callback(new ServerAnswer(eventsList));
                });
                    
                _eventsRouter.Remove(id);
            }
            else
            {
                // Without a cmd id match, each event name is tried as the key of an answer-by-name
                // task; the whole event list goes to the task, and the entry is removed so later
                // events of that name are not routed to it.
                for (int i = 0, count = eventsList.Count; i < count; ++i)
                {
                    var message = eventsList[i] as Dictionary<string, object>;
                    var command = ServerMessageUtility.getCommandFromEvent(message);
                    if (command == "ping") continue;

                    if (_eventsRouter.TryGetValue(command, out messageTask))
                    {
                        // Copied to a local variable because messageTask is overwritten on the
                        // next pass of the loop, before the queued callback runs.
                        var routedTask = messageTask;
                        _homeThread.execute(_ =>
                        {
                            routedTask.callback(new ServerAnswer(eventsList));
                        });
                        
                        _eventsRouter.Remove(command);
                    }
                }
            }

            // Queued after all of this payload's event and answer callbacks, so subscribers can
            // act once per payload.
            if (onDispatched != null)
            {
                _homeThread.execute(_ =>
                {
                    onDispatched();
                });
            }
        }

        private AsyncHttpRequest makeConnectToLobbyRequest()
        {
            string userId = _userIdentification.getUserId();
            
            // The server type name is sent as idents, and lobbyAnswer looks up the same name as a
            // key in the JSON reply.
            string url = string.Format("{0}/get_backends?uid={1}&idents={2}", _settings.serverConfiguration.lobbyServer, userId, type.ToString());

            AsyncHttpRequest request = new AsyncHttpRequest(AsyncHttpRequest.Method.GET, url)
            {
                callback = lobbyAnswer
            };
            
            _log.Log(LogTag, SubTag + " Connecting to lobby: " + url);
            
            return request;
        }

        /// <summary>
        /// A non-200 code, a parse exception or a reply without an entry for this type each end in
        /// AuthenticationFailed with _connectionParameters left null. On success the entry is
        /// merged into a new FrontServerParameters.
        /// </summary>
        public void lobbyAnswer(AsyncHttpRequest request, int code, string body)
        {
            if (code != 200)
            {
                _log.LogErrorFormat(LogTag, "'{0}' lobby answer code != 200", SubTag);
                if (onError != null) onError("XConnection.AuthenticationFailed", this);
                return;
            }
            _log.LogFormat(LogTag, "'{1}' lobby answer: '{0}'", body, SubTag);

            // try to parse response
            try
            {
                var response = _jsonToDictionary.parse(body);
                if (response.ContainsKey(type.ToString()))
                {
                    _connectionParameters = MergeObjectUtility.mergeTo(response[type.ToString()] as Dictionary<string, object>, new FrontServerParameters());
                }
            }
            catch
            {
                _connectionParameters = null;   
            }

            if (_connectionParameters == null)
            {
                _log.LogError(LogTag, SubTag + " Can't parse response from lobby server!");
                if (onError != null) onError("XConnection.AuthenticationFailed", this);
                return;
            }

            _log.Log(LogTag, SubTag + " Lobby " + _connectionParameters.host);
        }

        /// <summary>
        /// Extra fields sent with authentication: main is 1 only for the main server, and mobile is
        /// always 1.
        /// </summary>
        private class AuthenticationExtra
        {
            public int main;
            public int mobile;
            public string instance;
        }

        private void authenticateClient()
        {
            InitStatHelper.sendEvent(InitStatHelper.InitStep.run_step_client_xinfo,
                "id/s", _connectionParameters.id, "status", "rcpt");
            
            _log.Log(LogTag, SubTag +  string.Format(" Authenticating... Instance id: {0}", _connectionParameters.id));
            AuthenticationExtra extra = new AuthenticationExtra
            {
                instance = INSTANCE_ID.ToString(),
                mobile = 1,
                main = isMainServer ? 1 : 0
            };
            _connection.authenticate(_connectionParameters.id, _authToken, extra);
        }
        
        /// <summary>
        /// Called once the socket connects. After a reconnect, the session is restored instead of
        /// authenticated again; the flag is then cleared so the next connect authenticates.
        /// </summary>
        private void onXConnectionDone()
        {
            // authenticate
            if (_reconnecting)
            {
                _log.Log(LogTag, SubTag + " Restoring connection...");
                _connection.restore();
            }
            else
            {
                authenticateClient();
            }
            _reconnecting = false;
        }

        /// <summary>
        /// Static, so every PiratesServer in the process sends the same instance id; it is
        /// generated on first read and kept while it is nonzero.
        /// </summary>
        private static long _INSTANCE_ID;
        private static long INSTANCE_ID
        {
            get
            {
                if (_INSTANCE_ID == 0)
                {
                    _INSTANCE_ID = new Random().Next() * 9007199254740992L;
                }
                
                return _INSTANCE_ID;
            }
        }

        private void onXConnectionClosed()
        {
            // The router is copied and cleared before the callbacks run, so callbacks that send
            // new messages can add entries without breaking the loop and without being failed
            // themselves.
            Dictionary<object, MessageTask> recordsCopy = new Dictionary<object, MessageTask>(_eventsRouter);

            _eventsRouter.Clear();

            foreach (var kvp in recordsCopy)
            {
                // Each pending task is answered synchronously here, not on the home thread, with
                // the disconnected error type.
                ServerAnswer answer = new ServerAnswer(null, true, ServerErrorDisconnected);
                kvp.Value.callback(answer);
            }

            // onError is raised before onConnectionClose.
            if (onError != null) onError("PiratesServer.ConnectionClosed", this);
            if (onConnectionClose != null) onConnectionClose(type);

            _reconnecting = false;
        }

        private void onXConnectionReconnect()
        {
            _log.Log(LogTag,SubTag + " Reconnecting...");
            _reconnecting = true;
        }

        private void onXConnectionData(Dictionary<string, object> data)
        {
            processServerData(data);
        }

        /// <summary>
        /// Error payloads go through the same path as data, so a pending request with a matching
        /// cmd id gets an error answer.
        /// </summary>
        private void onXConnectionError(Dictionary<string, object> error)
        {
            processServerData(error);
        }

        private void onConnectionAuthenticated()
        {
            if (onConnected != null) onConnected(type);
        }

        /// <summary>
        /// Restored sessions raise the same onConnected event as fresh authentications.
        /// </summary>
        private void onConnectionReconnected()
        {
            if (onConnected != null) onConnected(type);
        }
        
        private void onPingAnswer()
        {
            if (onPong != null) onPong();
        }


        /// <summary>
        /// Both data events receive the command name and the raw event dictionary; ping events are
        /// never passed on.
        /// </summary>
        public event System.Action<string, Dictionary<string, object>> onBeforeData;
        public event System.Action<string, Dictionary<string, object>> onData;

        public event System.Action onDispatched;
        public event Action<string, PiratesServer> onError;
        public event System.Action<ServerType> onConnectionClose;
        public event System.Action<ServerType> onConnected;
        public event System.Action onPong;
    }
}
