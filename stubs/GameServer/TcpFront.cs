// Stands in for the game's server: the TCP game connection of the client (Server.XConnection over TcpClientZE).
// Each packet is one UTF-8 JSON object followed by a zero byte, both ways. Client packets: {"type":"auth","id","token",
// "extra"}, {"type":"restore","session","received"}, {"type":"ping"}, {"type":"message","number","data":{"name","cmd_id",..}}.
// Server packets: {"name":"auth","data":{"session"}}, {"name":"restore","data":{"received"}}, {"name":"pong"},
// {"name":"data","number":k,"data":{"cmd_id","srv_time","events":[..]}} and errors {"error":true,"name","descr","fatal","data"}.
// A connection that sends nothing (the client's port probe) is closed quietly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class TcpFront
	{
		/// <summary>A signed-in session: what the client sent last and the numbered packets sent to it (resent after restore)</summary>
		private class Session
		{
			public string id;
			public int received;
			public int lastNumber;
			public readonly List<KeyValuePair<int, string>> sent = new List<KeyValuePair<int, string>>();
		}

		private const int KeptPackets = 256;

		private readonly World _world;
		private readonly Commands _commands;
		private readonly TcpListener _listener;
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		private int _sessionCounter;

		public TcpFront(World world, int port)
		{
			_world = world;
			_commands = new Commands(world);
			_listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void start()
		{
			_listener.Start();
			Thread thread = new Thread(acceptLoop) { IsBackground = true, Name = "tcp accept" };
			thread.Start();
		}

		public void stop()
		{
			_listener.Stop();
		}

		private void acceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread thread = new Thread(() => serve(client)) { IsBackground = true, Name = "tcp client" };
				thread.Start();
			}
		}

		private void serve(TcpClient client)
		{
			Session session = null;
			using (client)
			{
				NetworkStream stream = client.GetStream();
				MemoryStream packet = new MemoryStream();
				byte[] buffer = new byte[8192];
				try
				{
					int count;
					while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						for (int i = 0; i < count; i++)
						{
							if (buffer[i] != 0)
							{
								packet.WriteByte(buffer[i]);
								continue;
							}
							string raw = Encoding.UTF8.GetString(packet.ToArray());
							packet.SetLength(0);
							session = process(stream, session, raw);
						}
					}
				}
				catch (IOException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private Session process(NetworkStream stream, Session session, string raw)
		{
			JsonObject packet;
			try
			{
				packet = JsonNode.Parse(raw) as JsonObject;
			}
			catch (Exception)
			{
				packet = null;
			}
			string type = packet == null ? null : (string) packet["type"];

			if (type == "auth")
			{
				if ((string) packet["token"] != _world.token)
				{
					send(stream, new JsonObject {["error"] = true, ["name"] = "auth", ["descr"] = "bad token", ["fatal"] = true});
					return null;
				}
				lock (_sessions)
				{
					session = new Session { id = "s" + (++_sessionCounter) + "-" + packet["id"] };
					_sessions[session.id] = session;
				}
				send(stream, new JsonObject {["name"] = "auth", ["data"] = new JsonObject {["session"] = session.id}});
				if (packet["extra"] is JsonObject extra && extra["main"] != null && (int) extra["main"] == 0)
				{
					sendData(stream, session, 0, _commands.chatState()); // the chat server tells a new connection its rooms
				}
				return session;
			}

			if (type == "restore")
			{
				Session restored;
				lock (_sessions)
				{
					_sessions.TryGetValue((string) packet["session"] ?? "", out restored);
				}
				if (restored == null)
				{
					send(stream, new JsonObject {["error"] = true, ["name"] = "restore", ["descr"] = "no such session", ["fatal"] = false});
					return null;
				}
				int clientReceived = packet["received"] == null ? 0 : (int) packet["received"];
				List<string> resend = new List<string>();
				lock (restored)
				{
					send(stream, new JsonObject {["name"] = "restore", ["data"] = new JsonObject {["received"] = restored.received}});
					foreach (KeyValuePair<int, string> sent in restored.sent)
					{
						if (sent.Key > clientReceived)
						{
							resend.Add(sent.Value);
						}
					}
				}
				foreach (string again in resend)
				{
					write(stream, again);
				}
				return restored;
			}

			if (type == "ping")
			{
				send(stream, new JsonObject {["name"] = "pong"});
				return session;
			}

			if (type == "message" && session != null)
			{
				JsonObject data = packet["data"] as JsonObject ?? new JsonObject();
				string name = (string) data["name"];
				int cmdId = data["cmd_id"] == null ? 0 : (int) data["cmd_id"];
				lock (session)
				{
					if (packet["number"] != null)
					{
						int number = (int) packet["number"];
						if (number <= session.received)
						{
							return session; // sent again after a restore, already answered
						}
						session.received = number;
					}
				}

				Reply reply;
				try
				{
					reply = _commands.answer(name, data);
				}
				catch (Exception e)
				{
					// a server's fault is answered as such, and the connection lives on
					Console.Error.WriteLine("{0}: {1}", name, e);
					reply = Reply.error("internal_error", e.Message);
				}
				Console.WriteLine("message {0} #{1}: {2}", name, cmdId, reply.errorType ?? "ok");
				if (reply.errorType != null)
				{
					send(stream, new JsonObject
					{
						["error"] = true, ["name"] = name, ["descr"] = reply.descr, ["fatal"] = false,
						["data"] = new JsonObject {["cmd_id"] = cmdId, ["type"] = reply.errorType},
					});
				}
				else
				{
					sendData(stream, session, cmdId, reply.events);
					if (reply.later != null)
					{
						sendData(stream, session, 0, reply.later);
					}
				}
				return session;
			}

			send(stream, new JsonObject
			{
				["error"] = true, ["name"] = type ?? "packet", ["descr"] = session == null ? "not signed in" : "bad packet", ["fatal"] = false,
				["data"] = new JsonObject {["cmd_id"] = 0, ["type"] = "bad_packet"},
			});
			return session;
		}

		private void sendData(NetworkStream stream, Session session, int cmdId, JsonArray events)
		{
			lock (session)
			{
				int number = ++session.lastNumber;
				JsonObject packet = new JsonObject
				{
					["name"] = "data",
					["number"] = number,
					["data"] = new JsonObject {["cmd_id"] = cmdId, ["srv_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["events"] = events},
				};
				string raw = World.text(packet);
				session.sent.Add(new KeyValuePair<int, string>(number, raw));
				if (session.sent.Count > KeptPackets)
				{
					session.sent.RemoveAt(0);
				}
				write(stream, raw);
			}
		}

		private static void send(NetworkStream stream, JsonObject packet)
		{
			write(stream, World.text(packet));
		}

		private static void write(NetworkStream stream, string raw)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(raw);
			byte[] framed = new byte[bytes.Length + 1];
			Buffer.BlockCopy(bytes, 0, framed, 0, bytes.Length);
			lock (stream)
			{
				stream.Write(framed, 0, framed.Length);
			}
		}
	}
}
