/*
 * Frames messages over a TCP socket with a trailing zero byte. Each connect starts a background
 * thread that connects, then reads the stream and splits it into messages. Events reach the main
 * thread through post, which drops them if the generation number has changed since, so a replaced
 * or closed connection stays silent. _sync guards the shared client, stream and generation, and
 * release lets only the first caller tear down the current connection and report it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Server
{
    /// <summary>
    /// TCP-клиент, у которого каждое сообщение заканчивается нулевым байтом (zero-ended).
    /// Соединение и чтение идут в отдельном потоке, события передаются в главный поток через IHomeThreadHelper.
    /// closeSync закрывает соединение без события onClosed.
    /// </summary>
    public class TcpClientZE : INetworkClient
    {
        private const byte Terminator = 0;
        private const int ReadBufferSize = 8192;

        private readonly IHomeThreadHelper _homeThread;
        private readonly object _sync = new object();

        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Raised by each connect and closeSync; every event carries the value from its start and
        /// is delivered only if it still matches.
        /// </summary>
        private int _generation;

        public TcpClientZE(IHomeThreadHelper homeThread)
        {
            _homeThread = homeThread;
        }

        public event Action<INetworkClient> onConnected;
        public event Action<INetworkClient> onClosed;
        public event Action<INetworkClient, string> onConnectionError;
        public event Action<INetworkClient, byte[]> onReceived;

        public bool isConnected
        {
            get
            {
                lock (_sync)
                {
                    return _stream != null;
                }
            }
        }

        public void connect(string host, int port)
        {
            TcpClient client = new TcpClient();
            int generation;
            lock (_sync)
            {
                closeClient();
                // Closing first under the same lock means the previous connection's reader thread
                // finds itself replaced, and its events are dropped.
                generation = ++_generation;
                _client = client;
            }

            Thread thread = new Thread(() => connectAndRead(client, generation, host, port));
            thread.IsBackground = true;
            thread.Name = "TcpClientZE " + host + ":" + port;
            thread.Start();
        }

        public void send(byte[] data)
        {
            NetworkStream stream;
            TcpClient client;
            int generation;
            lock (_sync)
            {
                stream = _stream;
                client = _client;
                generation = _generation;
            }

            if (stream == null)
            {
                return;
            }

            // Example: data of 3 bytes becomes a 4-byte packet ending in 0.
            byte[] packet = new byte[data.Length + 1];
            Buffer.BlockCopy(data, 0, packet, 0, data.Length);
            packet[data.Length] = Terminator;

            try
            {
                // Locking the stream keeps writes from several threads from interleaving bytes of
                // different packets.
                lock (stream)
                {
                    stream.Write(packet, 0, packet.Length);
                }
            }
            catch (Exception)
            {
                if (release(client))
                {
                    post(generation, _ => { if (onClosed != null) onClosed(this); });
                }
            }
        }

        public void closeSync()
        {
            lock (_sync)
            {
                closeClient();
                // Bumping the generation also drops events already queued for the closed
                // connection.
                ++_generation;
            }
        }

        private void connectAndRead(TcpClient client, int generation, string host, int port)
        {
            NetworkStream stream;
            try
            {
                client.Connect(host, port);
                client.NoDelay = true;
                stream = client.GetStream();
            }
            catch (Exception e)
            {
                if (release(client))
                {
                    post(generation, _ => { if (onConnectionError != null) onConnectionError(this, e.Message); });
                }
                return;
            }

            lock (_sync)
            {
                // connect or closeSync ran while this thread was connecting; the new socket is
                // closed with no event.
                if (_client != client)
                {
                    client.Close();
                    return;
                }
                _stream = stream;
            }

            post(generation, _ => { if (onConnected != null) onConnected(this); });

            MemoryStream message = new MemoryStream();
            byte[] buffer = new byte[ReadBufferSize];
            try
            {
                int count;
                // Bytes accumulate across reads until a terminator: reads of "ab" and "c\0d\0"
                // yield the messages "abc" and "d". Two terminators in a row yield an empty
                // message, and bytes after the last terminator are discarded when reading ends.
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        if (buffer[i] != Terminator)
                        {
                            message.WriteByte(buffer[i]);
                            continue;
                        }

                        // A fresh array per message, so each posted closure keeps its own bytes
                        // while message is reused.
                        byte[] bytes = message.ToArray();
                        message.SetLength(0);
                        post(generation, _ => { if (onReceived != null) onReceived(this, bytes); });
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when the server closes (Read returns 0) or Read fails; if closeSync or
            // connect already replaced this client, release returns false and nothing is reported.
            if (release(client))
            {
                post(generation, _ => { if (onClosed != null) onClosed(this); });
            }
        }

        // Освобождает соединение, если оно ещё текущее. false - соединение уже закрыто или заменено.
        private bool release(TcpClient client)
        {
            lock (_sync)
            {
                if (_client != client)
                {
                    return false;
                }
                closeClient();
                return true;
            }
        }

        private void closeClient()
        {
            if (_client != null)
            {
                _client.Close();
            }
            _client = null;
            _stream = null;
        }

        // События старого соединения (после closeSync или нового connect) не передаются.
        private void post(int generation, Action<object> action)
        {
            _homeThread.execute(x =>
            {
                bool current;
                lock (_sync)
                {
                    // Compared when the action runs on the main thread, not when it is posted.
                    current = generation == _generation;
                }

                if (current)
                {
                    action(x);
                }
            });
        }
    }
}
