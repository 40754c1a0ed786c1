// Chat, news feed and profiles of the server stand-in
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
	}
}
