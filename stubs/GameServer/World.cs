// Stands in for the game's server: the world it answers from, read from world.json, kept in memory and changed by
// the requests. Changes are state diffs in the client's own form (Common.MergeObject): a plain key merges objects
// and replaces values and lists, "=key" replaces, "+key" adds numbers and appends list items, "-key" subtracts
// numbers, removes list items, removes the keys named by an object value, or else removes the key itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class World
	{
		public readonly object sync = new object();

		private readonly JsonObject _root;

		private World(JsonObject root)
		{
			_root = root;
		}

		public static World load(string path, System.Collections.Generic.IEnumerable<string> extraParts)
		{
			JsonObject root = parse(path);
			// the parts of the world kept by area in the "world" folder beside it are merged in, in name order
			string parts = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "world");
			if (Directory.Exists(parts))
			{
				string[] files = Directory.GetFiles(parts, "*.json");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					apply(root, parse(file));
				}
			}
			foreach (string file in extraParts)
			{
				apply(root, parse(file));
			}
			return new World(root);
		}

		private static JsonObject parse(string path)
		{
			return JsonNode.Parse(File.ReadAllText(path), null, new System.Text.Json.JsonDocumentOptions { CommentHandling = System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
		}

		/// <summary>Id of the one player</summary>
		public string uid { get { return (string) _root["uid"]; } }

		/// <summary>Sign-in token given by social/application and checked by the TCP "auth" packet</summary>
		public string token { get { return (string) _root["token"]; } }

		/// <summary>State of the player as GOPlayer reads it (game_start sends it whole)</summary>
		public JsonObject player { get { return section("player"); } }

		/// <summary>State of the chat as GOChat reads it ({"rooms": {id: ChatRoom}})</summary>
		public JsonObject chat { get { return section("chat"); } }

		/// <summary>Fields of the social/application reply besides the user id and the token</summary>
		public JsonObject social { get { return section("social"); } }

		/// <summary>resourceRevisions and resourceChecksums of the meta reply</summary>
		public JsonObject resources { get { return section("resources"); } }

		/// <summary>Game profiles of the other players: id -> ProfileDetailed fields</summary>
		public JsonObject profiles { get { return section("profiles"); } }

		/// <summary>Messages answered by reading: name -> player path (string) or event fields (object)</summary>
		public JsonObject reads { get { return section("reads"); } }

		/// <summary>Rewards of a state-changing message: name -> key -> player diff</summary>
		public JsonObject rewards { get { return section("rewards"); } }

		public JsonObject section(string name)
		{
			JsonObject value = _root[name] as JsonObject;
			if (value == null)
			{
				value = new JsonObject();
				_root[name] = value;
			}
			return value;
		}

		/// <summary>Value at a dotted path ("clan.info.name") or null</summary>
		public static JsonNode at(JsonObject root, string path)
		{
			JsonNode node = root;
			foreach (string part in path.Split('.'))
			{
				JsonObject obj = node as JsonObject;
				if (obj == null || !obj.TryGetPropertyValue(part, out node))
				{
					return null;
				}
			}
			return node;
		}

		private static readonly System.Text.Json.JsonSerializerOptions TextOptions = new System.Text.Json.JsonSerializerOptions
		{
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		/// <summary>JSON text of a node, with "+" and non-ASCII letters left as they are</summary>
		public static string text(JsonNode node)
		{
			return node.ToJsonString(TextOptions);
		}

		public static JsonNode copy(JsonNode node)
		{
			return node == null ? null : node.DeepClone();
		}

		/// <summary>Applies a diff to the state the way the client merges it</summary>
		public static void apply(JsonObject target, JsonObject diff)
		{
			foreach (KeyValuePair<string, JsonNode> item in diff)
			{
				char command = item.Key.Length > 0 && "+-=".IndexOf(item.Key[0]) >= 0 ? item.Key[0] : ' ';
				string name = command == ' ' ? item.Key : item.Key.Substring(1);
				JsonNode current = target[name];
				JsonNode value = item.Value;

				if (command == '=')
				{
					target[name] = copy(value);
				}
				else if (command == '-')
				{
					if (current is JsonArray && value != null)
					{
						JsonArray list = (JsonArray) current;
						foreach (JsonNode removed in value is JsonArray ? (JsonArray) value : new JsonArray(copy(value)))
						{
							for (int i = list.Count - 1; i >= 0; i--)
							{
								if (JsonNode.DeepEquals(list[i], removed))
								{
									list.RemoveAt(i);
								}
							}
						}
					}
					else if (isNumber(current) && isNumber(value))
					{
						target[name] = numberNode(number(current) - number(value));
					}
					else if (current is JsonObject && value is JsonObject && ((JsonObject) value).Count > 0)
					{
						foreach (KeyValuePair<string, JsonNode> key in (JsonObject) value)
						{
							((JsonObject) current).Remove(key.Key);
						}
					}
					else
					{
						target.Remove(name);
					}
				}
				else if (command == '+' && current is JsonArray)
				{
					foreach (JsonNode added in value is JsonArray ? (JsonArray) value : new JsonArray(copy(value)))
					{
						((JsonArray) current).Add(copy(added));
					}
				}
				else if (command == '+' && isNumber(current) && isNumber(value))
				{
					target[name] = numberNode(number(current) + number(value));
				}
				else if (current is JsonObject && value is JsonObject)
				{
					apply((JsonObject) current, (JsonObject) value);
				}
				else
				{
					target[name] = copy(value);
				}
			}
		}

		private static bool isNumber(JsonNode node)
		{
			return node is JsonValue && ((JsonValue) node).GetValueKind() == System.Text.Json.JsonValueKind.Number;
		}

		private static JsonNode numberNode(double value)
		{
			return value == Math.Floor(value) && Math.Abs(value) < 9e15 ? JsonValue.Create((long) value) : JsonValue.Create(value);
		}

		// a number however it was made (read from a file or put by a change)
		internal static double number(JsonNode node)
		{
			return double.Parse(node.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
