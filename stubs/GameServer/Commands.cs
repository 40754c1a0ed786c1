// Stands in for the game's server: answers of the messages (SM* classes of the client) from the world.
// A message that changes the state makes a diff in the client's form, applies it to the world and sends it back in the
// event "users": {uid: diff}; a message named in the world's "reads" is answered from the world; the rest get an error.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>Answer to one message: events, or an error of a type</summary>
	public class Reply
	{
		public JsonArray events;
		public JsonArray later; // events sent after the answer, in a packet of their own
		public string errorType;
		public string descr;

		public static Reply error(string type, string descr)
		{
			return new Reply { errorType = type, descr = descr };
		}
	}

	/// <summary>Marks a handler of Commands for the message of that name</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MessageAttribute : Attribute
	{
		public readonly string name;

		public MessageAttribute(string name)
		{
			this.name = name;
		}
	}

	public partial class Commands
	{
		private const int ChatChunkSize = 100; // Data.GameObjects.Chat.ServerMessage.ChunkSize

		private readonly World _world;
		private readonly Dictionary<string, Func<JsonObject, Reply>> _handlers;

		public Commands(World world)
		{
			_world = world;
			_handlers = new Dictionary<string, Func<JsonObject, Reply>>
			{
				{"game_start", gameStart},
				{"ping", x => change("ping", new JsonObject())},
				{"push_notification_edit_settings", x => change("push_notification_edit_settings", new JsonObject())},
				{"flag_set", x => change("flag_set", diff("flags", new JsonObject {[str(x, "key")] = World.copy(x["value"])}))},
				{"storage_set", x => change("storage_set", diff("storage", new JsonObject {[str(x, "key")] = str(x, "value")}))},
				{"set_team", x => change("set_team", diff("heroes", new JsonObject {["team"] = World.copy(x["team"]) ?? new JsonArray()}))},
				{"user_change_name", x => change("user_change_name", new JsonObject {["nickname"] = str(x, "value")})},
				{"quest_activate", questActivate},
				{"quest_cancel", questCancel},
				{"tournament_enter", tournamentEnter},
				{"payment_check", x => Reply.error("not_paid", "no payment is ever made on the stand-in")},
				{"send_message", sendChatMessage},
				{"get_history", getChatHistory},
			};
			// handlers of an area, in partial files of this class: methods marked [Message("name")]
			foreach (System.Reflection.MethodInfo method in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
			{
				MessageAttribute message = (MessageAttribute) Attribute.GetCustomAttribute(method, typeof(MessageAttribute));
				if (message != null)
				{
					_handlers[message.name] = (Func<JsonObject, Reply>) method.CreateDelegate(typeof(Func<JsonObject, Reply>), this);
				}
			}
		}

		/// <summary>Names answered by a handler (reads of the world come on top)</summary>
		public IEnumerable<string> names { get { return _handlers.Keys; } }

		public Reply answer(string name, JsonObject data)
		{
			lock (_world.sync)
			{
				Func<JsonObject, Reply> handler;
				if (name != null && _handlers.TryGetValue(name, out handler))
				{
					return handler(data);
				}
				if (name != null && _world.reads.ContainsKey(name))
				{
					return read(name);
				}
				return Reply.error("unknown_command", string.Format("the server stand-in does not answer '{0}'", name));
			}
		}

		private static long now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

		// A data file of the game as the stand-in serves it (files/ beside the program); null when there is none
		private static JsonObject dataFile(string name)
		{
			string path = System.IO.Path.Combine(AppContext.BaseDirectory, "files", name);
			return System.IO.File.Exists(path) ? JsonNode.Parse(System.IO.File.ReadAllText(path)).AsObject() : null;
		}

		private static string str(JsonObject data, string key)
		{
			JsonNode value = data[key];
			return value == null ? null : value is JsonValue && value.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string) value : value.ToJsonString();
		}

		private static JsonObject diff(string key, JsonNode value)
		{
			return new JsonObject {[key] = value};
		}

		private JsonObject makeEvent(string name, JsonObject user)
		{
			return new JsonObject {["name"] = name, ["users"] = new JsonObject {[_world.uid] = user}};
		}

		private Reply events(params JsonObject[] list)
		{
			return new Reply { events = new JsonArray(list) };
		}

		// Changes the player and answers with the change
		private Reply change(string name, JsonObject playerDiff)
		{
			World.apply(_world.player, playerDiff);
			return events(makeEvent(name, playerDiff));
		}

		// The player's reward for a message and key, from the world's "rewards"
		private JsonObject reward(string name, string key)
		{
			JsonObject table = _world.rewards[name] as JsonObject;
			return table == null ? null : World.copy(table[key]) as JsonObject;
		}

		private Reply gameStart(JsonObject data)
		{
			return events(makeEvent("game_start", (JsonObject) World.copy(_world.player)));
		}

		// "reads": name -> "player.path" answers that part of the player, an object is sent as the event's own fields
		private Reply read(string name)
		{
			JsonNode entry = _world.reads[name];
			JsonObject user = new JsonObject();
			JsonObject anEvent = makeEvent(name, user);
			if (entry is JsonObject)
			{
				foreach (KeyValuePair<string, JsonNode> field in (JsonObject) entry)
				{
					anEvent[field.Key] = World.copy(field.Value);
				}
			}
			else
			{
				string path = (string) entry;
				JsonObject part = user;
				string[] keys = path.Split('.');
				for (int i = 0; i < keys.Length - 1; i++)
				{
					JsonObject next = new JsonObject();
					part[keys[i]] = next;
					part = next;
				}
				part[keys[keys.Length - 1]] = World.copy(World.at(_world.player, path));
			}
			return events(anEvent);
		}

		private JsonObject activeMission(string mission)
		{
			return World.at(_world.player, "missions.active") is JsonObject active ? active[mission ?? ""] as JsonObject : null;
		}

		private Reply questActivate(JsonObject data)
		{
			string id = str(data, "id");
			if (string.IsNullOrEmpty(id))
			{
				return Reply.error("bad_arguments", "id is missing");
			}
			JsonObject quest = new JsonObject {["status"] = "active", ["nodes"] = new JsonObject(), ["start_quest"] = now};
			return change("quest_activate", diff("quests", diff("current", diff(id, quest))));
		}

		private Reply questCancel(JsonObject data)
		{
			string id = str(data, "id");
			if (!(World.at(_world.player, "quests.current") is JsonObject current) || !current.ContainsKey(id ?? ""))
			{
				return Reply.error("quest_not_active", id);
			}
			return change("quest_cancel", diff("quests", diff("-current", diff(id, null))));
		}

		// Entering an available tournament makes it active with its entrants and the player after them
		private Reply tournamentEnter(JsonObject data)
		{
			string id = str(data, "id");
			if (!(World.at(_world.player, "tournaments.available." + id) is JsonObject available))
			{
				return Reply.error("tournament_not_available", id);
			}

			JsonObject users = World.copy(available["users"]) as JsonObject ?? new JsonObject();
			users[_world.uid] = new JsonObject {["score"] = 0, ["count"] = 0, ["place"] = users.Count + 1};
			JsonObject active = new JsonObject
			{
				["instance_id"] = id + "-" + now,
				["start"] = now,
				["score"] = 0,
				["users"] = users,
			};
			if (available["rewards"] != null)
			{
				active["rewards"] = World.copy(available["rewards"]);
			}
			JsonObject tournamentsDiff = new JsonObject {["-available"] = diff(id, null), ["active"] = diff(id, active)};
			return change("tournament_enter", diff("tournaments", tournamentsDiff));
		}

		private JsonObject chatRoom(string roomId)
		{
			return World.at(_world.chat, "rooms") is JsonObject rooms ? rooms[roomId ?? ""] as JsonObject : null;
		}

		// The message goes to the end of the room's "message" list; the answer carries it as a chat state diff
		private Reply sendChatMessage(JsonObject data)
		{
			string roomId = str(data, "room_id");
			JsonObject room = chatRoom(roomId);
			if (room == null)
			{
				return Reply.error("room_not_found", roomId);
			}

			int count = room["message"] is JsonArray list ? list.Count : 0;
			JsonObject message = new JsonObject
			{
				["chunk"] = count / ChatChunkSize + 1,
				["chunk_ident"] = count % ChatChunkSize,
				["date"] = now,
				["user_id"] = long.Parse(_world.uid),
				["message"] = str(data, "message"),
				["type"] = "text",
				["status"] = "sent",
				["room_id"] = roomId,
				["reports_cnt"] = 0,
			};
			JsonObject roomDiff = new JsonObject
			{
				["+message"] = new JsonArray(message),
				["last_history_chunk"] = count / ChatChunkSize + 1,
				["last_history_chunk_ident"] = count % ChatChunkSize,
			};
			JsonObject chatDiff = diff("rooms", diff(roomId, roomDiff));
			World.apply(_world.chat, chatDiff);
			return events(makeEvent("send_message", chatDiff));
		}

		// A chunk of the room's messages (ChatChunkSize a chunk, the first is 1) as the room's "history"
		private Reply getChatHistory(JsonObject data)
		{
			string roomId = str(data, "room_id");
			JsonObject room = chatRoom(roomId);
			if (room == null)
			{
				return Reply.error("room_not_found", roomId);
			}

			int chunk = data["chunk_id"] == null ? 1 : (int) data["chunk_id"];
			JsonArray history = new JsonArray();
			int count = 0;
			if (room["message"] is JsonArray messages)
			{
				count = messages.Count;
				for (int i = (chunk - 1) * ChatChunkSize; i < Math.Min(count, chunk * ChatChunkSize); i++)
				{
					history.Add(World.copy(messages[i]));
				}
			}
			JsonObject roomState = new JsonObject
			{
				["history"] = history,
				["last_history_chunk"] = Math.Max(count - 1, 0) / ChatChunkSize + 1,
				["last_history_chunk_ident"] = Math.Max(count - 1, 0) % ChatChunkSize,
			};
			return events(makeEvent("get_history", diff("rooms", diff(roomId, roomState))));
		}
	}
}
