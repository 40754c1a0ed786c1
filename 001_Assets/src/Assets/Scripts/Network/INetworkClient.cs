using System;

namespace Server
{
    /// <summary>
    /// Сетевой клиент, который принимает и отправляет целые сообщения (массивы байт).
    /// События приходят в главном потоке.
    /// </summary>
    public interface INetworkClient
    {
        event Action<INetworkClient> onConnected;
        event Action<INetworkClient> onClosed;
        event Action<INetworkClient, string> onConnectionError;
        event Action<INetworkClient, byte[]> onReceived;

        bool isConnected { get; }

        void connect(string host, int port);
        void send(byte[] data);
        void closeSync();
    }
}
