// Stands in for the game's server, PvP: the player and clan ladders (ordered by rating and score, the day's ones by the growth
// of the power), the users' info they load and the defence team. The other players are the world's
// reads.get_user_info.users_info (world/pvp.json), the clans the world's clans (world/clan.json, as get_clan_data gives them).
// A tournament fight (battle "tour") is against the entrant one place above, with his defence team (world's "defenders");
// a win swaps the two places; the result moves the player's and the rival's rating by the Elo rule (K = 32). A finished
// tournament's reward (tournaments.rewards) is claimed once.
// PvP buildings (sites, player.pvp_buildings.by_id): the owner claims a building's income (the template's rewards of
// pvp_buildings.json) once its time is out; the time starts again from the template's rewards_duration.
// Taunts: a message available to the player (player.custom_messages) of the category of its place (custom_messages.json)
// is set on the defence team or on a building the player holds.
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
				["clan"] = new JsonObject {["id"] = World.copy(World.at(player, "clan.id")), ["name"] = World.copy(World.at(player, "clan.info.name"))},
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
			return usersAnswer("get_user_info", data, user => World.copy(user));
		}

		// The online status of the users asked for (a list's rows ask every half minute)
		[Message("get_user_online")]
		private Reply getUserOnline(JsonObject data)
		{
			return usersAnswer("get_user_online", data, user => new JsonObject {["status"] = World.copy(user["status"])});
		}

		// users_info of the users asked for ("args.ids"), each as the part of his info picked
		private Reply usersAnswer(string name, JsonObject data, Func<JsonNode, JsonNode> part)
		{
			JsonObject users = usersInfo();
			JsonObject answer = new JsonObject();
			foreach (JsonNode id in World.at(data, "args.ids") as JsonArray ?? new JsonArray())
			{
				if (users[(string) id] != null)
				{
					answer[(string) id] = part(users[(string) id]);
				}
			}
			JsonObject anEvent = makeEvent(name, new JsonObject());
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
			JsonObject anEvent = makeEvent("clan_ladder", new JsonObject());
			anEvent["ladders"] = new JsonObject {["clan_ladder"] = ordered(clans, "score")};
			return events(anEvent);
		}

		// The day's ladders: the users and the clans by the growth of their power since the day's start (the world's
		// day_start_power; one not there has not grown), with the player's own growth and his clan's
		[Message("user_daily_ladder")]
		private Reply userDailyLadder(JsonObject data)
		{
			return dailyLadder("user_daily_ladder", usersInfo(), "users", _world.uid, "my_daily_delta");
		}

		[Message("clan_daily_ladder")]
		private Reply clanDailyLadder(JsonObject data)
		{
			return dailyLadder("clan_daily_ladder", _world.clans, "clans", playerClanId, "my_clan_daily_delta");
		}

		private Reply dailyLadder(string name, JsonObject infos, string kind, string own, string ownDelta)
		{
			JsonObject start = _world.section("day_start_power")[kind] as JsonObject ?? new JsonObject();
			Dictionary<string, long> growth = infos.ToDictionary(x => x.Key, x => number(x.Value["power"]) - number(start[x.Key] ?? x.Value["power"]));
			JsonObject anEvent = makeEvent(name, new JsonObject());
			anEvent["ladders"] = new JsonObject
			{
				[name] = new JsonArray(growth.OrderByDescending(x => x.Value).Select(x => (JsonNode) new JsonObject {["id"] = x.Key, ["power_delta"] = x.Value}).ToArray()),
				[ownDelta] = growth.TryGetValue(own, out long delta) ? delta : 0,
			};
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

		private const int RatingFactor = 32;

		// The Elo change of the attacker's rating for a fight's result against the defender
		private static int ratingDelta(long attacker, long defender, bool win)
		{
			double expected = 1 / (1 + Math.Pow(10, (defender - attacker) / 400.0));
			return (int) Math.Round(RatingFactor * ((win ? 1 : 0) - expected));
		}

		private JsonObject tourUser(string tour, string user)
		{
			return World.at(_world.player, "tournaments.active." + tour + ".users." + user) as JsonObject;
		}

		private Reply tourPreview(JsonObject parameters)
		{
			string tour = str(parameters, "ident");
			string rival = str(parameters, "enemy_id");
			JsonObject self = tourUser(tour, _world.uid);
			JsonObject enemy = tourUser(tour, rival);
			if (self == null || enemy == null || number(enemy["place"]) != number(self["place"]) - 1)
			{
				return Reply.error("tournament_rival_not_attackable", rival);
			}
			if (!(World.at(_world.section("defenders"), rival) is JsonArray team))
			{
				return Reply.error("rival_without_defenders", rival);
			}

			string id = string.Format("tour-{0}-{1}-{2}", tour, rival, ++_battleCount);
			JsonObject preview = reward("battle_preview", "terms") ?? new JsonObject();
			preview["type"] = "tour";
			preview["status"] = "preview";
			preview["enemy"] = World.copy(team);
			preview["battle_params"] = new JsonObject {["tour_id"] = tour, ["rival_id"] = rival};
			return battleChange("battle_preview", id, preview);
		}

		private Reply tourFinish(string id, JsonObject state, bool win)
		{
			string tour = (string) World.at(state, "battle_params.tour_id");
			string rival = (string) World.at(state, "battle_params.rival_id");
			JsonObject self = tourUser(tour, _world.uid);
			JsonObject enemy = tourUser(tour, rival);
			JsonObject rivalInfo = World.at(_world.reads, "get_user_info.users_info." + rival) as JsonObject;
			long rating = number(World.at(_world.player, "rating.player"));
			int delta = ratingDelta(rating, number(rivalInfo?["rating"]), win);
			if (rivalInfo != null)
			{
				rivalInfo["rating"] = number(rivalInfo["rating"]) - delta;
			}

			JsonObject users = new JsonObject();
			users[_world.uid] = new JsonObject {["count"] = number(self["count"]) + 1, ["score"] = number(self["score"]) + Math.Max(delta, 0)};
			if (win)
			{
				users[_world.uid]["place"] = number(enemy["place"]);
				users[rival] = new JsonObject {["place"] = number(self["place"])};
			}
			JsonObject playerDiff = diff("-battle", diff(id, null));
			playerDiff["tournaments"] = diff("active", diff(tour, diff("users", users)));
			playerDiff["rating"] = diff("player", rating + delta);
			return change("battle_finish", playerDiff);
		}

		// A finished tournament's reward (player.tournaments.rewards, the place's rewards) is given once and the result leaves
		[Message("tournament_claim_rewards")]
		private Reply tournamentClaimRewards(JsonObject data)
		{
			string id = str(data, "id");
			if (!(World.at(_world.player, "tournaments.rewards." + id) is JsonObject result))
			{
				return Reply.error("tournament_not_finished", id);
			}
			JsonObject playerDiff = diff("tournaments", diff("-rewards", diff(id, null)));
			if (result["rewards"] is JsonObject rewards)
			{
				grant(playerDiff, rewards);
			}
			return change("tournament_claim_rewards", playerDiff);
		}

		// The player's view of a PvP building (its owner, troops, reward time...), or null
		private JsonObject buildingData(string type)
		{
			return World.at(_world.player, "pvp_buildings.by_id." + type + ".building_data") as JsonObject;
		}

		// The building as it stands now, to the one who looks at it
		[Message("pvp_building_preview")]
		private Reply pvpBuildingPreview(JsonObject data)
		{
			string type = str(data, "type");
			if (!(buildingData(type) is JsonObject building))
			{
				return Reply.error("pvp_building_not_found", type);
			}
			return change("pvp_building_preview", diff("pvp_buildings", diff("by_id", diff(type, diff("building_data", World.copy(building))))));
		}

		[Message("pvp_building_claim_rewards")]
		private Reply pvpBuildingClaimRewards(JsonObject data)
		{
			string type = str(data, "type");
			JsonObject building = buildingData(type);
			if (building == null || number(World.at(building, "owner.id")).ToString() != _world.uid)
			{
				return Reply.error("pvp_building_not_owner", type);
			}
			if (number(building["time_left_until_reward"]) > 0)
			{
				return Reply.error("pvp_building_reward_not_ready", type);
			}
			JsonObject template = dataFile("pvp_buildings.json")[type] as JsonObject;
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in template["rewards"] as JsonObject)
			{
				wealth["+" + item.Key] = World.copy(item.Value);
			}
			JsonObject buildingDiff = diff("building_data", diff("time_left_until_reward", World.copy(template["rewards_duration"])));
			JsonObject playerDiff = diff("wealth", wealth);
			playerDiff["pvp_buildings"] = diff("by_id", diff(type, buildingDiff));
			return change("pvp_building_claim_rewards", playerDiff);
		}

		// A taunt the player may set in a category, else null
		private string taunt(JsonObject data, string category)
		{
			string id = str(data, "message_id");
			bool available = World.at(_world.player, "custom_messages.available." + id) != null;
			return available && (string) World.at(dataFile("custom_messages.json"), id + ".category") == category ? id : null;
		}

		[Message("defenders_set_message")]
		private Reply defendersSetMessage(JsonObject data)
		{
			string id = taunt(data, "defenders");
			if (id == null)
			{
				return Reply.error("message_not_available", str(data, "message_id"));
			}
			return change("defenders_set_message", diff("defenders", diff("message", id)));
		}

		[Message("pvp_building_send_message")]
		private Reply pvpBuildingSendMessage(JsonObject data)
		{
			string type = str(data, "type");
			string id = taunt(data, "pvp_site");
			if (id == null || number(World.at(buildingData(type), "owner.id")).ToString() != _world.uid)
			{
				return Reply.error("message_not_available", str(data, "message_id"));
			}
			return change("pvp_building_send_message", diff("pvp_buildings", diff("by_id", diff(type, diff("building_data", diff("message", id))))));
		}
	}
}
