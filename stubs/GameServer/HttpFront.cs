// Stands in for the game's server: the HTTP calls of the client's start, on 127.0.0.1.
//   GET  /get_backends?uid=..&idents=Game,Chat,UserInfo -> {"Game": {"id", "host", "port": [tcp port]}, ..} (PiratesServer, MultiServer)
//   GET  /router?device_id=..&v=..                        -> {"backend": "127.0.0.1:P", "static_host"} (GameController)
//   GET  /meta?version=..                                 -> {"meta": {"urls": {"lobbyServer", "fileServer", "resourceRevisions",
//                                                            "resourceChecksums"}}} (GameController; the client asks https, this is plain http)
//   POST /social/application                              -> the sign-in reply read by RpcPandaServer (social.AUTH, social.user.id, ..)
//   GET  /files/<path>                                    -> a file of the "files" folder beside the world file, or 404
//                                                            (the meta lists every file there when the world lists none)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class HttpFront
	{
		private readonly World _world;
		private readonly int _port;
		private readonly int _tcpPort;
		private readonly string _filesFolder;
		private readonly HttpListener _listener = new HttpListener();

		public HttpFront(World world, int port, int tcpPort, string filesFolder)
		{
			_world = world;
			_port = port;
			_tcpPort = tcpPort;
			_filesFolder = filesFolder;
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		}

		private string baseUrl { get { return "http://127.0.0.1:" + _port; } }

		public void start()
		{
			_listener.Start();
			Thread thread = new Thread(acceptLoop) { IsBackground = true, Name = "http accept" };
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
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => serve(context));
			}
		}

		private void serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			while (path.Contains("//"))
			{
				path = path.Replace("//", "/");
			}
			Console.WriteLine("http {0} {1}", request.HttpMethod, request.Url.PathAndQuery);

			try
			{
				if (path == "/get_backends")
				{
					reply(context, 200, backends(request.QueryString["idents"]));
				}
				else if (path == "/router")
				{
					reply(context, 200, new JsonObject {["backend"] = "127.0.0.1:" + _port, ["static_host"] = "127.0.0.1:" + _port});
				}
				else if (path == "/meta")
				{
					reply(context, 200, meta());
				}
				else if (path == "/social/application" && request.HttpMethod == "POST")
				{
					reply(context, 200, socialApplication());
				}
				else if (path.StartsWith("/files/"))
				{
					file(context, path.Substring("/files/".Length));
				}
				else
				{
					reply(context, 404, new JsonObject {["code"] = 404, ["message"] = "not found: " + path});
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("http error: {0}", e);
				reply(context, 500, new JsonObject {["code"] = 500, ["message"] = e.Message});
			}
		}

		// One TCP port serves every role; the id names the role
		private JsonObject backends(string idents)
		{
			JsonObject result = new JsonObject();
			foreach (string ident in (string.IsNullOrEmpty(idents) ? "Game,Chat,UserInfo" : idents).Split(','))
			{
				result[ident] = new JsonObject
				{
					["id"] = ident.ToLowerInvariant() + "-1",
					["host"] = "127.0.0.1",
					["port"] = new JsonArray(_tcpPort),
				};
			}
			return result;
		}

		private JsonObject meta()
		{
			JsonObject urls;
			lock (_world.sync)
			{
				urls = (JsonObject) World.copy(_world.resources);
			}
			urls["lobbyServer"] = baseUrl;
			urls["fileServer"] = baseUrl + "/files";
			if (urls["resourceRevisions"] == null || ((JsonObject) urls["resourceRevisions"]).Count == 0)
			{
				urls["resourceRevisions"] = fileRevisions();
			}
			if (urls["resourceChecksums"] == null)
			{
				urls["resourceChecksums"] = new JsonObject();
			}
			return new JsonObject {["meta"] = new JsonObject {["urls"] = urls}};
		}

		// The world's "social" section is the reply; the token, the user id, the time and the session number are filled in
		private JsonObject socialApplication()
		{
			lock (_world.sync)
			{
				JsonObject social = _world.social;
				social["session_number"] = (social["session_number"] == null ? 0 : (int) social["session_number"]) + 1;

				JsonObject result = (JsonObject) World.copy(social);
				World.apply(result, new JsonObject
				{
					["social"] = new JsonObject
					{
						["AUTH"] = _world.token,
						["user"] = new JsonObject {["id"] = long.Parse(_world.uid)},
					},
					["now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				});
				return result;
			}
		}

		// every file of the files folder (its path under the folder), at revision 1: the game's data to download
		private JsonObject fileRevisions()
		{
			JsonObject revisions = new JsonObject();
			if (Directory.Exists(_filesFolder))
			{
				string root = Path.GetFullPath(_filesFolder);
				string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					revisions[Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '/')] = "1";
				}
			}
			return revisions;
		}

		private void file(HttpListenerContext context, string relative)
		{
			string root = Path.GetFullPath(_filesFolder);
			string full = Path.GetFullPath(Path.Combine(root, relative));
			if (!full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full))
			{
				reply(context, 404, new JsonObject {["code"] = 404, ["message"] = "no file " + relative});
				return;
			}
			send(context, 200, "application/octet-stream", File.ReadAllBytes(full));
		}

		private static void reply(HttpListenerContext context, int status, JsonObject body)
		{
			send(context, status, "application/json", Encoding.UTF8.GetBytes(World.text(body)));
		}

		private static void send(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}
	}
}
