/*
 * Presents several PiratesServer connections, one per ServerType, as a single IServer. The
 * constructor creates Game, Chat and UserInfo servers, with only Game marked main. The event
 * wrappers subscribe a handler to each of them at once, and each message is routed to the server
 * named by its serverType. socialAuthentication runs an RPC that yields the auth token, user id
 * and time offsets, then passes the token to every server's init. connect asks the lobby for
 * backends, feeds its reply to every server and raises "XConnection.AuthenticationDone" once all
 * main servers have connected; main-server errors become dispatched events, while failed secondary
 * servers are reconnected after a pause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Platform.Notifications;
using Data.Server;
using Game;
using Server.Rpc;
using Thirdparty;
using Game.Stat;
using Common;

namespace Server
{
    public class MultiServer : IServer
    {
        private const string LogTag = "MultiServer";
        private const string Signature = "mobile-2395";
        /// <summary>
        /// Milliseconds that sendImportantMessage waits for an answer before calling onSlow.
        /// </summary>
        private const int SLOW_RESPONSE_TIMEOUT = 2000; //ms
        /// <summary>
        /// Milliseconds that serverError waits before retrying a secondary server that dropped and
        /// may reconnect.
        /// </summary>
        private const int ReconnectPauseTime = 5000; //ms

        private static long _INSTANCE_ID;
        /// <summary>
        /// Holds one server per type. The constructor fills it and shutdown empties it. allServers
        /// iterates it and the send methods index it directly, so a message's type must still be
        /// present when it is sent.
        /// </summary>
        private readonly Dictionary<ServerType, PiratesServer> _servers = new Dictionary<ServerType, PiratesServer>();

        #region IServerAsyncWrapper implementation

        private readonly IEventDispatcher _eventDispatcher;
        private readonly ISettings _settings;
        private readonly ILog _log;
        private readonly Platform.IPlatformStuff _platformStuff;
        private readonly IUserIdentification _userIdentification;
        private readonly IHomeThreadHelper _homeThread;
        private readonly IScheduler _scheduler;
        private readonly IServerTime _serverTime;

        private readonly ISmartFactory<IRpcPandaServerContext> _rpcPandaServerContextFactory;
        private readonly INotificationCenter _notificationCenter;
        private readonly Platform.SocialStuff.IAuthenticationProvider _socialAuthentication;
        private readonly IAsyncHttpClient _httpClient;

        private string _authToken;
        /// <summary>
        /// Null until socialAuthenticationCoroutine gets a successful reply; the same token is what
        /// each server receives through init.
        /// </summary>
        public string authToken { get { return _authToken; } }
        public string userId { get; private set; }
        /// <summary>
        /// Read from Unity on every access, so it reflects the current reachability rather than a
        /// cached value.
        /// </summary>
        public UnityEngine.NetworkReachability systemNetworkType { get { return UnityEngine.Application.internetReachability; } }

        /// <summary>
        /// Last successful social authentication reply; left unchanged when the RPC fails.
        /// </summary>
        private SocialApplication _socialAppReply;

        /// <summary>
        /// Callbacks from sendPing calls still waiting for a pong; serverPong invokes them together
        /// and then clears the list.
        /// </summary>
        private event Action onLastPingComplete;

        public MultiServer(
            IEventDispatcher eventDispatcher,
            ISettings settings,
            ILog log,
            Platform.IPlatformStuff platformStuff,
            IAsyncHttpClient httpClient,
            IScheduler scheduler,
            IServerTime serverTime,
            IJsonToDictionary jsonToDictionary,
            IUserIdentification userIdentification,
            IHomeThreadHelper homeThread,
            ISmartFactory<IRpcPandaServerContext> rpcPandaServerFactory,
            INotificationCenter notificationCenter,
            Platform.SocialStuff.IAuthenticationProvider socialAuthentication)
        {
            _eventDispatcher = eventDispatcher;
            _settings = settings;
            _log = log;
            _platformStuff = platformStuff;
            _userIdentification = userIdentification;
            _homeThread = homeThread;
            _scheduler = scheduler;
            _serverTime = serverTime;

            _rpcPandaServerContextFactory = rpcPandaServerFactory;

            _notificationCenter = notificationCenter;
            _socialAuthentication = socialAuthentication;

            _httpClient = httpClient;

            // Creation order is Game, Chat, UserInfo. The flag passed to createServer makes only
            // Game a main server, and lobbyAnswer, close, isMainServerActive and serverError
            // branch on that flag. Adding the same type twice would throw from Dictionary.Add.
            List<ServerType> serversToCreate = new List<ServerType>();
            serversToCreate.Add(ServerType.Game);
            serversToCreate.Add(ServerType.Chat);
            serversToCreate.Add(ServerType.UserInfo);

            for (int i = 0; i < serversToCreate.Count; i++)
            {
                createServer(serversToCreate[i], serversToCreate[i] == ServerType.Game);
            }
        }

        #region PiratesServer event wrappers

        /// <summary>
        /// Each wrapper below forwards add and remove to every server present at that moment, so
        /// one subscription receives the event from all three servers. The ServerType argument
        /// tells the handler which server raised it. A handler added after shutdown reaches no
        /// server.
        /// </summary>
        public event Action<ServerType> onConnected
        {
            add
            {
                Action<ServerType> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onConnected += handler;
                });
            }

            remove
            {
                Action<ServerType> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onConnected -= handler;
                });
            }
        }

        public event Action<ServerType> onConnectionClose
        {
            add
            {
                Action<ServerType> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onConnectionClose += handler;
                });
            }

            remove
            {
                Action<ServerType> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onConnectionClose -= handler;
                });
            }
        }

        public event Action<bool, string> connectionStateCallback
        {
            add
            {
                Action<bool, string> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.connectionStateCallback += handler;
                });
            }

            remove
            {
                Action<bool, string> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.connectionStateCallback -= handler;
                });
            }
        }

        public event Action<string, Dictionary<string, object>> onBeforeData
        {
            add
            {
                Action<string, Dictionary<string, object>> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onBeforeData += handler;
                });
            }

            remove
            {
                Action<string, Dictionary<string, object>> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onBeforeData -= handler;
                });
            }
        }

        public event Action<string, Dictionary<string, object>> onData
        {
            add
            {
                Action<string, Dictionary<string, object>> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onData += handler;
                });
            }

            remove
            {
                Action<string, Dictionary<string, object>> handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onData -= handler;
                });
            }
        }

        public event Action onDispatched
        {
            add
            {
                Action handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onDispatched += handler;
                });
            }

            remove
            {
                Action handler = value;
                allServers(delegate (PiratesServer server)
                {
                    server.onDispatched -= handler;
                });
            }
        }

        #endregion
        #endregion
        static long INSTANCE_ID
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

        #region IServerAsyncWrapper implementation

        public void shutdown()
        {
            _log.Log(LogTag, "Shutdown.");
            // Unhooks the error and pong handlers before shutting each server down, so late
            // callbacks from a closing server do not reach serverError or serverPong. The
            // dictionary is cleared only after the loop, because changing it while allServers
            // enumerates would throw.
            allServers(delegate (PiratesServer server)
            {
                server.onError -= serverError;
                server.onPong -= serverPong;
                server.shutdown();
            });
            _servers.Clear();
        }

        public void connect()
        {
            // Builds a comma list of server types for the lobby query, for example
            // "Game,Chat,UserInfo"; the comma is added only once servers is non-empty.
            string servers = string.Empty;
            allServers(delegate (PiratesServer server)
            {
                servers = string.Format("{0}{1}{2}", servers, string.IsNullOrEmpty(servers) ? string.Empty : ",", server.type);
            });

            string userId = _userIdentification.getUserId();
            string url = String.Format("{0}/get_backends?uid={1}&idents={2}",
                _settings.serverConfiguration.lobbyServer,
                userId,
                servers);

            _log.Log(LogTag, " Connecting to lobby: " + url);

            // Removing before adding keeps exactly one serverError subscription per server. This
            // holds even when connect runs again after close has unhooked the secondary servers
            // and left the main one hooked.
            allServers(delegate (PiratesServer server)
            {
                server.onError -= serverError;
                server.onError += serverError;
            });

            // lobbyAnswer runs when the HTTP request completes, so this method returns before any
            // server connects.
            _httpClient.sendAsync(new AsyncHttpRequest(AsyncHttpRequest.Method.GET, url)
            {
                callback = lobbyAnswer,
            });
        }

        private void lobbyAnswer(AsyncHttpRequest request, int code, string body)
        {
            // Counts main servers first so the connect callbacks below know how many completions
            // to wait for. With the current set this is 1 (Game), and it drops to 0 when Game's
            // connect finishes.
            int mainServersCount = 0;

            allServers(delegate (PiratesServer server)
            {
                if (server.isMainServer)
                {
                    mainServersCount++;
                }
            });

            allServers(delegate (PiratesServer server)
            {
                // Every server gets the same lobby response code and body, which are not checked
                // here, and is asked to connect right after parsing it.
                server.lobbyAnswer(request, code, body);
                server.connect(delegate
                {
                    if (server.isMainServer)
                    {
                        mainServersCount--;
                    }

                    // The event fires on the completion that takes the main-server count to zero;
                    // completions of non-main servers never change the count.
                    if (server.isMainServer && mainServersCount == 0)
                    {
                        _eventDispatcher.executeEvent("XConnection.AuthenticationDone", null);
                    }
                });
            });
        }

        /// <summary>
        /// Runs action on each server in key order. The action must not add or remove servers,
        /// since changing a Dictionary during enumeration throws.
        /// </summary>
        private void allServers(Action<PiratesServer> action)
        {
            foreach (ServerType key in _servers.Keys)
            {
                action(_servers[key]);
            }
        }

        public void close()
        {
            // Main servers keep their serverError subscription after close, so their errors still
            // reach the event dispatcher. Secondary servers are unhooked so serverError does not
            // schedule a reconnect for a closed one. All servers stay in the dictionary for a
            // later connect.
            allServers(delegate (PiratesServer server)
            {
                if (!server.isMainServer)
                {
                    server.onError -= serverError;
                }

                server.close();
            });
        }

        public bool isMainServerActive()
        {
            // Starts true, so with no main servers the answer is true; the loop stops at the first
            // main server that is not active.
            bool mainServersActive = true;

            foreach (KeyValuePair<ServerType, PiratesServer> keyServer in _servers)
            {
                if (keyServer.Value.isMainServer == false)
                {
                    continue;
                }

                if (!isServerActive(keyServer.Key))
                {
                    mainServersActive = false;

                    break;
                }
            }

            return mainServersActive;
        }

        public bool isServerActive(ServerType type)
        {
            // type must be a key in _servers; the indexer throws for a missing key rather than
            // reaching the null check.
            PiratesServer server = _servers[type];

            return server != null && server.active;
        }

        public void socialAuthentication(Action<SocialApplication> onDone, Action<string> onError)
        {
            // Runs the authentication steps as a coroutine on the home thread; the result comes
            // back through onDone or onError.
            _homeThread.executeCoroutine(socialAuthenticationCoroutine(onDone, onError));
        }

        private IEnumerator socialAuthenticationCoroutine(Action<SocialApplication> onDone, Action<string> onError)
        {
            var rpcPanda = _rpcPandaServerContextFactory.create() as IRpcPandaServerContext;

            _log.Log(LogTag, "Social authentication...");

            IGameController gameController = TheGame.ioc.getClass<IGameController>(false);
            string environment = "IOS";
            string socialId = null;
            string socialNickname = null;
            string gameCenterToken = null;
            string playServicesToken = null;
            string pushToken = string.Empty;

            // The push token is sent only when push availability is known and true; otherwise an
            // empty string goes to the server.
            if (gameController.pushNotificationAvailability.HasValue &&
                gameController.pushNotificationAvailability.Value)
            {
                pushToken = _notificationCenter.remoteNotificationToken;
            }

            string partner = PartnerHelper.partner;

            // When no partner is known yet, waits through PartnerHelper.waitForPartner with a
            // limit of 2000 and then reads it again. The partner may still be empty afterwards.
            if (string.IsNullOrEmpty(partner))
            {
                _log.Log(LogTag, "Wait for partner");

                yield return PartnerHelper.waitForPartner(2000f);
            }

            partner = PartnerHelper.partner;

            // Both flags are set before the RPC is sent, so they stay set even if authentication
            // then fails. partnerSended is set only when a non-empty partner goes into the
            // request.
            PartnerHelper.socialAuthenticated = true;

            if (!string.IsNullOrEmpty(partner))
            {
                PartnerHelper.partnerSended = true;
            }

            string appsflyerId = AppsFlyerPirates.getAppsflyerId();
            string deviceModel = _platformStuff.getDeviceModel();
            environment = "Android";

            // When Play Services server data is present, the social id, alias and token come from
            // the provider; otherwise those fields stay null. Either way, an init statistics event
            // records which branch ran.
            if (_socialAuthentication.serverAuthenticationData != null)
            {
                _log.Log(LogTag, "Authenticating with Play Services...");
                socialId = _socialAuthentication.user.id;
                socialNickname = _socialAuthentication.user.alias;
                playServicesToken = _socialAuthentication.authenticationToken();

                InitStatHelper.sendEvent(
                    InitStatHelper.InitStep.run_step_client_ps_auth,
                    "status/pd", "with_play_services");
            }
            else
            {
                _log.Log(LogTag, "Authenticating without Play Services...");

                InitStatHelper.sendEvent(
                    InitStatHelper.InitStep.run_step_client_ps_auth,
                    "status/pd", "without_play_services");
            }

            int offsetSeconds = PhoneUtility.getLocalTimeOffset();
            string offsetString = _settings.localSettings.clientTimeOffset;

            // A stored clientTimeOffset setting takes precedence. Otherwise the local offset
            // becomes a signed string: 10800 gives "+10800", -3600 gives "-3600" and 0 gives "+0".
            if (string.IsNullOrEmpty(offsetString))
            {
                offsetString = string.Format("{0}{1}", offsetSeconds >= 0 ? "+" : "-", Math.Abs(offsetSeconds));
            }

            yield return rpcPanda.socialAuthentication(new PandaRegistrationContext()
            {
                id = _userIdentification.getUserId(),
                environment = environment,
                socialId = socialId,
                socialNickname = socialNickname,
                gameCenterAuthToken = gameCenterToken,
                playServicesAuthToken = playServicesToken,
                pushToken = pushToken,
                partner = partner,
                appsFlyerId = appsflyerId,
                deviceModel = deviceModel,
                clientUTC0Offset = offsetString,
                version = _settings.localSettings.clientVersion
            });

            // On failure the coroutine stops before touching authToken, userId, server time or the
            // servers, so their earlier values stay in place.
            if (rpcPanda.isError)
            {
                onError(rpcPanda.error);

                yield break;
            }

            _socialAppReply = rpcPanda.socialApplicationReply;

            _log.LogFormat(LogTag, "user.id = {0}\nAUTH = {1}\ngmtOffset = {2},\nbundlesPart: {3}",
                _socialAppReply.userId, _socialAppReply.auth, _socialAppReply.gmtOffsetServer, _socialAppReply.bundlePart);

            // Stored before the servers are initialised, so authToken already holds the new value
            // when each init runs and when onDone is called.
            _authToken = _socialAppReply.auth;
            userId = _socialAppReply.userId.ToString();
            // Hands the server and client UTC offsets from the reply to the shared server time.
            _serverTime.updateOffsets(_socialAppReply.gmtOffsetServer, _socialAppReply.gmtOffsetClient);

            allServers(delegate (PiratesServer server)
            {
                server.init(_authToken);
            });

            onDone(_socialAppReply);
        }

        public void sendMessage(SMBase message)
        {
            // Each send overload routes by message.serverType, which must still be a key in
            // _servers; after shutdown no type is.
            _servers[message.serverType].sendMessage(message);
        }

        public ICoroutineInstruction sendMessageWait(SMBase message)
        {
            return _servers[message.serverType].sendMessageWait(message);
        }

        public void sendMessage(SMBase message, Action<ServerAnswer> answerReceiver, bool filterResponse = false, bool checkSlowConnection = true)
        {
            _servers[message.serverType].sendMessage(message, answerReceiver, filterResponse, checkSlowConnection);
        }

        public void sendMessage(SMBase message,
            Action<string, Dictionary<string, object>> target,
            Action<string> onServerError,
            bool filterResponse = false)
        {
            _servers[message.serverType].sendMessage(message, target, onServerError, filterResponse);
        }

        public void sendImportantMessage(SMBase message, Action onSlow, Action onDone)
        {
            // Schedules onSlow after 2000 ms; if any answer, error answers included, arrives
            // first, the task is removed and onSlow never runs. Example: an answer at 500 ms calls
            // only onDone, while an answer at 3000 ms calls onSlow at 2000 ms and onDone at 3000
            // ms. Either callback may be null.
            ISchedulerTask task = _scheduler.schedule(SLOW_RESPONSE_TIMEOUT, delegate (object _) { if (onSlow != null) { onSlow(); } }, null);

            _servers[message.serverType].sendMessage(message,
                delegate (ServerAnswer x)
                {
                    _scheduler.remove(task);

                    if (onDone != null)
                    {
                        onDone();
                    }

                }, false, true);
        }

        public void sendImportantMessage(SMBase message)
        {
            // Sends with an empty receiver, so an answer is requested and slow-connection checking
            // stays on, but nothing is done with the reply.
            sendMessage(message, delegate (ServerAnswer x) { }, false, true);
        }

        public void sendPing(Action onDone)
        {
            PiratesServer server;
            // Only an active Game server is pinged; otherwise onDone is dropped and never called.
            if (_servers.TryGetValue(ServerType.Game, out server) && server.active)
            {
                // Several pings can be pending at once; all their callbacks wait in
                // onLastPingComplete and run on the next pong.
                onLastPingComplete += onDone;
                server.sendPing();
            }
        }
        #endregion

        private void createServer(ServerType type, bool isMain)
        {
            // Builds the server through the IoC container, passing its type and main flag as extra
            // arguments. It is hooked to the error and pong handlers before being stored.
            PiratesServer server = IoCUtility.instantiateWithDependencies<PiratesServer>(TheGame.ioc, type, isMain);

            server.onError += serverError;
            server.onPong += serverPong;

            _log.LogFormat(LogTag, "created server of type '{0}'", type);
            _servers.Add(type, server);
        }

        private void serverError(string error, PiratesServer server)
        {
            // Errors from a main server, or with no server given, are dispatched as events named
            // by the error string. A secondary server gets a reconnect attempt only when it is
            // inactive and allows reconnecting. Errors from an active secondary server are
            // ignored.
            if (server == null || server.isMainServer)
            {
                _eventDispatcher.executeEvent(error, null);
            }
            else if (!server.active && server.isMayReconnect)
            {
                _scheduler.schedule(ReconnectPauseTime, delegate (object obj)
                {
                    // Checked again when the 5000 ms pause ends, so a server that became active in
                    // the meantime is not connected twice.
                    if (!server.isMainServer && !server.active)
                    {
                        server.connect(() => { });
                    }
                }, null);
            }
        }

        private void serverPong()
        {
            // A pong from any server completes the pending pings, since serverPong is hooked to
            // every server. Clearing afterwards makes each callback run once.
            if (onLastPingComplete != null)
            {
                onLastPingComplete();
            }
            onLastPingComplete = null;
        }
    }
}
