/*
 * Contract for the client's server connections. connect and close manage the sessions, each
 * ServerType reports through onConnected and onConnectionClose, and incoming payloads surface
 * through onBeforeData and onData. Messages can be sent without waiting, as an awaitable
 * instruction, or with answer callbacks. The important-message variants add a callback for slow
 * delivery.
 */
using System;
using System.Collections.Generic;
using Data.Server;
using Server.Rpc;
using UnityEngine;

namespace Server
{
    /// <summary>
    /// Соединение клиента с игровыми серверами (игра, чат, информация о пользователях).
    /// </summary>
    public interface IServer
    {
        event Action<ServerType> onConnected;
        event Action<ServerType> onConnectionClose;
        event Action<bool, string> connectionStateCallback;
        event Action<string, Dictionary<string, object>> onBeforeData;
        event Action<string, Dictionary<string, object>> onData;
        event Action onDispatched;

        string userId { get; }
        NetworkReachability systemNetworkType { get; }

        void connect();
        void close();
        void shutdown();

        bool isMainServerActive();
        bool isServerActive(ServerType type);

        void socialAuthentication(Action<SocialApplication> onDone, Action<string> onError);

        void sendMessage(SMBase message);
        ICoroutineInstruction sendMessageWait(SMBase message);
        void sendMessage(SMBase message, Action<ServerAnswer> answerReceiver, bool filterResponse = false, bool checkSlowConnection = true);
        /// <summary>
        /// This overload delivers the answer as a name plus a data dictionary and takes a separate
        /// error callback.
        /// </summary>
        void sendMessage(SMBase message, Action<string, Dictionary<string, object>> target, Action<string> onServerError, bool filterResponse = false);
        void sendImportantMessage(SMBase message, Action onSlow, Action onDone);
        void sendImportantMessage(SMBase message);
    }
}
