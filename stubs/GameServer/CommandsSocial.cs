// Chat, news feed and profiles of the server stand-in
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		/// <summary>The player's chat rooms, sent by the chat server when a connection signs in</summary>
		public JsonArray chatState()
		{
			lock (_world.sync)
			{
				return new JsonArray(makeEvent("chat_state", diff("rooms", World.copy(_world.chat["rooms"]) ?? new JsonObject())));
			}
		}

		// A report counts against the message (its reports_cnt in the next history)
		[Message("report_chat_message")]
		private Reply reportChatMessage(JsonObject data)
		{
			string roomId = str(data, "room_id");
			JsonObject room = chatRoom(roomId);
			if (room == null)
			{
				return Reply.error("room_not_found", roomId);
			}
			int chunk = data["chunk"] == null ? 0 : (int) data["chunk"];
			int ident = data["chunk_ident"] == null ? 0 : (int) data["chunk_ident"];
			JsonObject message = null;
			foreach (JsonNode item in room["message"] as JsonArray ?? new JsonArray())
			{
				if ((int) item["chunk"] == chunk && (int) item["chunk_ident"] == ident)
				{
					message = (JsonObject) item;
				}
			}
			if (message == null)
			{
				return Reply.error("message_not_found", roomId + ":" + chunk + ":" + ident);
			}
			message["reports_cnt"] = (int) message["reports_cnt"] + 1;
			return events(makeEvent("report_chat_message", new JsonObject()));
		}

		// A private room of the player and the target (the same room when they have one); its members are both
		[Message("create_private_room")]
		private Reply createPrivateRoom(JsonObject data)
		{
			string target = str(data, "target_id");
			if (string.IsNullOrEmpty(target) || target == _world.uid)
			{
				return Reply.error("bad_target", target);
			}
			string roomId = "private_" + string.Join("_", new[] {_world.uid, target}.OrderBy(id => long.Parse(id)));
			JsonObject room = chatRoom(roomId) ?? new JsonObject
			{
				["created_at"] = now,
				["type"] = "private",
				["members"] = new JsonArray(_world.uid, target),
				["last_history_chunk"] = 1,
				["last_history_chunk_ident"] = 0,
				["message"] = new JsonArray(),
			};
			return chatChange("create_private_room", diff("rooms", diff(roomId, World.copy(room))));
		}

		[Message("leave_private_room")]
		private Reply leavePrivateRoom(JsonObject data)
		{
			string roomId = str(data, "room_id");
			if (privateRoom(roomId) == null)
			{
				return Reply.error("room_not_found", roomId);
			}
			return chatChange("leave_private_room", diff("rooms", diff("-" + roomId, null)));
		}

		// The player blocks the other member of a private room for a while (seconds): the room's bans hold them
		[Message("ban_user_on_chat")]
		private Reply banUserOnChat(JsonObject data)
		{
			string roomId = str(data, "room_id");
			string target = str(data, "target_id");
			JsonObject room = privateRoom(roomId);
			if (room == null || !(room["members"] as JsonArray).Any(member => (string) member == target))
			{
				return Reply.error("room_not_found", roomId);
			}
			JsonObject ban = new JsonObject {["expired_at"] = now + (long) data["duration"], ["reason"] = "private"};
			return chatChange("ban_user_on_chat", diff("rooms", diff(roomId, diff("bans", diff(target, ban)))));
		}

		// Unblocks the target in the room named, or in the private room the player shares with them
		[Message("unban_user_on_chat")]
		private Reply unbanUserOnChat(JsonObject data)
		{
			string target = str(data, "target_id");
			string roomId = str(data, "room_id") ?? (World.at(_world.chat, "rooms") as JsonObject)
				.Where(room => privateRoom(room.Key) != null && (room.Value["members"] as JsonArray).Any(member => (string) member == target))
				.Select(room => room.Key).FirstOrDefault();
			if (!(World.at(_world.chat, "rooms." + roomId + ".bans." + target) is JsonObject))
			{
				return Reply.error("not_banned", target);
			}
			return chatChange("unban_user_on_chat", diff("rooms", diff(roomId, diff("bans", diff("-" + target, null)))));
		}

		// A message of the clan room is pinned over it (a game server message: the clan of the player is its room)
		[Message("clan_pin_message")]
		private Reply clanPinMessage(JsonObject data)
		{
			string roomId = clanRoomId();
			int chunk = (int) World.at(data, "args.chunk");
			int ident = (int) World.at(data, "args.chunk_ident");
			JsonNode message = (World.at(_world.chat, "rooms." + roomId + ".message") as JsonArray ?? new JsonArray())
				.FirstOrDefault(item => (int) item["chunk"] == chunk && (int) item["chunk_ident"] == ident);
			if (message == null)
			{
				return Reply.error("message_not_found", roomId + ":" + chunk + ":" + ident);
			}
			JsonObject pinned = new JsonObject {["message"] = World.copy(message["message"])};
			return chatChange("clan_pin_message", diff("rooms", diff(roomId, diff("pinned", pinned))));
		}

		[Message("clan_unpin_message")]
		private Reply clanUnpinMessage(JsonObject data)
		{
			return chatChange("clan_unpin_message", diff("rooms", diff(clanRoomId(), diff("=pinned", null))));
		}

		// Changes the chat state and answers with the change
		private Reply chatChange(string name, JsonObject chatDiff)
		{
			World.apply(_world.chat, chatDiff);
			return events(makeEvent(name, chatDiff));
		}

		private JsonObject privateRoom(string roomId)
		{
			JsonObject room = chatRoom(roomId);
			return room != null && str(room, "type") == "private" ? room : null;
		}

		private string clanRoomId()
		{
			return (World.at(_world.chat, "rooms") as JsonObject).Where(room => str((JsonObject) room.Value, "type") == "clan")
				.Select(room => room.Key).FirstOrDefault();
		}

		// Game profiles of the players asked for: the player's own from its state (name, level, rating), the others' from the world
		[Message("get_game_profile")]
		private Reply getGameProfile(JsonObject data)
		{
			JsonObject found = new JsonObject();
			foreach (JsonNode id in World.at(data, "args.ids") as JsonArray ?? new JsonArray())
			{
				string key = (string) id;
				JsonObject profile = World.copy(key == _world.uid ? World.at(_world.player, "game_profile." + key) : _world.profiles[key]) as JsonObject;
				if (profile == null)
				{
					continue;
				}
				if (key == _world.uid)
				{
					profile["name"] = World.copy(_world.player["nickname"]);
					profile["level"] = World.copy(_world.player["level"]);
					profile["rating"] = World.copy(World.at(_world.player, "rating.player"));
				}
				found[key] = profile;
			}
			JsonObject anEvent = makeEvent("get_game_profile", new JsonObject());
			anEvent["user_game_profile"] = found;
			return events(anEvent);
		}

		// The player's profile settings (locked and search_locked come as "lock" or "unlock"), kept in its game profile
		[Message("user_change_profile")]
		private Reply userChangeProfile(JsonObject data)
		{
			JsonObject settings = args(data);
			JsonObject profile = new JsonObject
			{
				["locked"] = str(settings, "locked") == "lock",
				["search_locked"] = str(settings, "search_locked") == "lock",
				["show_clan_tag"] = World.copy(settings["show_clan_tag"]),
				["show_vip"] = World.copy(settings["show_vip"]),
				["locale"] = World.copy(settings["locale"]),
			};
			return change("user_change_profile", diff("game_profile", diff(_world.uid, profile)));
		}

		// A system message is read: it is no longer open, and its rewards ([["gold", 50], ...]) are the player's
		[Message("view_direct_message")]
		private Reply viewDirectMessage(JsonObject data)
		{
			string id = str(data, "message_id");
			JsonObject message = World.at(_world.player, "direct_messages." + id) as JsonObject;
			if (message == null || str(message, "status") != "open")
			{
				return Reply.error("message_not_found", id);
			}
			JsonObject playerDiff = diff("direct_messages", diff(id, diff("status", "read")));
			JsonObject rewards = new JsonObject();
			foreach (JsonNode item in message["rewards"] as JsonArray ?? new JsonArray())
			{
				rewards[(string) item[0]] = World.copy(item[1]);
			}
			addRewards(playerDiff, rewards);
			return change("view_direct_message", playerDiff);
		}

		// The player's avatar: one of the avatars available to it (its state's avatar.available), kept in its game profile
		[Message("user_change_avatar")]
		private Reply userChangeAvatar(JsonObject data)
		{
			string avatar = str(data, "avatar");
			if (World.at(_world.player, "avatar.available." + avatar) == null)
			{
				return Reply.error("avatar_not_available", avatar);
			}
			return change("user_change_avatar", diff("game_profile", diff(_world.uid, diff("avatar", avatar))));
		}
	}
}
