// Stands in for the game's server, PvP: the player and clan ladders (ordered by rating and score), the users' info
// they load and the defence team. The other players are the world's
// reads.get_user_info.users_info, the other clans reads.get_clan_data.clans (world/pvp.json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		// Info of every user of the world (GOUserInfo): the others as the world holds them, the player from its state
		private JsonObject usersInfo()
		{
			// the world's players (world/clan.json), the ladder's players (world/pvp.json), the player himself
			JsonObject users = World.copy(_world.users) as JsonObject ?? new JsonObject();
			if (World.at(_world.reads, "get_user_info.users_info") is JsonObject ladder)
				World.apply(users, (JsonObject) World.copy(ladder));
			JsonObject player = _world.player;
			users[_world.uid] = new JsonObject
			{
				["name"] = World.copy(player["nickname"]),
				["avatar"] = World.copy(World.at(player, "game_profile.avatar")),
				["level"] = World.copy(player["level"]),
				["rating"] = World.copy(World.at(player, "rating.player")),
				["power"] = World.copy(World.at(player, "heroes.total_hero_weight")),
				["status"] = 0,
			};
			return users;
		}

		private static long number(JsonNode node)
		{
			return node == null ? 0 : (long) Math.Round(World.number(node));
		}

		// Ids ordered by a number of their info, the highest first
		private static JsonArray ordered(JsonObject infos, string key)
		{
			return new JsonArray(infos.OrderByDescending(x => number(x.Value[key])).Select(x => (JsonNode) x.Key).ToArray());
		}

		[Message("get_user_info")]
		private Reply getUserInfo(JsonObject data)
		{
			JsonObject users = usersInfo();
			JsonObject answer = new JsonObject();
			foreach (JsonNode id in World.at(data, "args.ids") as JsonArray ?? new JsonArray())
			{
				if (users[(string) id] != null)
				{
					answer[(string) id] = World.copy(users[(string) id]);
				}
			}
			JsonObject anEvent = makeEvent("get_user_info", new JsonObject());
			anEvent["users_info"] = answer;
			return events(anEvent);
		}

		[Message("user_ladder")]
		private Reply userLadder(JsonObject data)
		{
			JsonObject anEvent = makeEvent("user_ladder", new JsonObject());
			anEvent["ladders"] = new JsonObject {["user_ladder"] = ordered(usersInfo(), "rating")};
			return events(anEvent);
		}

		[Message("clan_ladder")]
		private Reply clanLadder(JsonObject data)
		{
			JsonObject clans = World.copy(_world.clans) as JsonObject ?? new JsonObject();
			if (World.at(_world.reads, "get_clan_data.clans") is JsonObject more)
				World.apply(clans, (JsonObject) World.copy(more));
			JsonObject anEvent = makeEvent("clan_ladder", new JsonObject());
			anEvent["ladders"] = new JsonObject {["clan_ladder"] = ordered(clans, "score")};
			return events(anEvent);
		}

		// The defence team: heroes of the player, as the missions' heroes (id, level)
		[Message("defenders_set_team")]
		private Reply defendersSetTeam(JsonObject data)
		{
			JsonArray team = new JsonArray();
			foreach (JsonNode id in data["team"] as JsonArray ?? new JsonArray())
			{
				if (!(World.at(_world.player, "heroes.by_id." + (string) id) is JsonObject hero))
				{
					return Reply.error("hero_not_found", (string) id);
				}
				team.Add(new JsonObject {["id"] = (string) id, ["l"] = World.copy(hero["l"])});
			}
			return change("defenders_set_team", diff("defenders", diff("=team", team)));
		}
	}
}
