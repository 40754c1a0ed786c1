/*
 * A background thread plays a raw TCP server and writes two NUL-terminated JSON packets in one
 * write, the first cut off mid-object. The XConnection from the game's container connects to it
 * while the test pumps Engine frames. Only the second packet may reach onData, and the first must
 * be logged as bad with its text.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Core;
using Server;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	/// <summary>The parse of the server's packets in the game's own connection (XConnection over TcpClientZE).</summary>
	public class PacketParseTests
	{
		[Fact]
		public void a_malformed_packet_is_logged_as_bad_and_the_next_good_packet_still_arrives()
		{
			Engine.start(typeof(TheGame).Assembly);
			List<string> errors = new List<string>();
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

			// Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
			// client.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					// Each packet ends in \0; the first stops right after "data": { so its JSON
					// never closes.
					byte[] packets = Encoding.UTF8.GetBytes("{\"number\": 1, \"data\": {\0{\"number\": 2, \"data\": {\"cmd_id\": 7}}\0");
					client.GetStream().Write(packets, 0, packets.Length);
					// The socket stays open for two seconds so the client can read both packets
					// before the server closes it.
					Thread.Sleep(2000);
				}
			}) { IsBackground = true };
			server.Start();

			XConnection connection = TheGame.ioc.instantiateWithDependencies<XConnection>();
			List<Dictionary<string, object>> received = new List<Dictionary<string, object>>();
			connection.onData += data => received.Add(data);
			connection.connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port, ServerType.Game);

			// Up to 2000 frames about 1 ms apart, stopping as soon as any packet has arrived; data
			// only comes in while frames run.
			for (int i = 0; i < 2000 && received.Count == 0; i++)
			{
				Engine.frame();
				Thread.Sleep(1);
			}

			Assert.Single(received);
			// Convert.ToInt32 lets the check hold whatever numeric type the parser gives 7.
			Assert.Equal(7, System.Convert.ToInt32(received[0]["cmd_id"]));
			Assert.Contains(errors, error => error.Contains("Bad packet '{\"number\": 1, \"data\": {'"));
			connection.closeSync();
			listener.Stop();
			Engine.reset();
		}
	}
}
