// PvP building (site) battles: battle_preview of type "pvp_building" (params.ident: the building) gives the building's troops
// as the enemy; the player's own building, a closed or a locked one is not attacked. The start takes the building's
// battle_price (pvp_buildings.json; refused when the player hasn't enough) and then tells the battle has started
// ("battle_started", a packet of its own, as the battle server sends it). The finish counts the attack; a win takes the
// building: its owner is the player, its troops the player's team, and the time until its reward is shortened by the
// template's skip_time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private Reply pvpBuildingBattlePreview(JsonObject parameters)
		{
			string type = str(parameters, "ident");
			JsonObject building = buildingData(type);
			if (building == null)
			{
				return Reply.error("pvp_building_not_found", type);
			}
			if (number(World.at(building, "owner.id")).ToString() == _world.uid)
			{
				return Reply.error("pvp_building_own", type);
			}
			if (building["closed"] is JsonNode closed && (bool) closed || building["locked"] is JsonNode locked && (bool) locked)
			{
				return Reply.error("pvp_building_unavailable", type);
			}

			string id = string.Format("pvp_building-{0}-{1}", type, ++_battleCount);
			JsonObject preview = reward("battle_preview", "terms") ?? new JsonObject();
			preview["type"] = "pvp_building";
			preview["status"] = "preview";
			preview["enemy"] = World.copy(building["troops"]) ?? new JsonArray();
			preview["battle_params"] = new JsonObject {["ident"] = type};
			return battleChange("battle_preview", id, preview);
		}

		// battle_start of a building's battle: its price paid (refused when the player can't), then "battle_started" after the answer
		private Reply pvpBuildingBattleStart(JsonObject state, JsonObject playerDiff)
		{
			string type = (string) World.at(state, "battle_params.ident");
			JsonObject price = charge(World.at(dataFile("pvp_buildings.json"), type + ".battle_price"));
			if (price == null)
			{
				return Reply.error("not_enough_resources", type);
			}
			JsonObject wealth = playerDiff["wealth"] as JsonObject ?? new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in price)
			{
				wealth[item.Key] = World.copy(item.Value);
			}
			playerDiff["wealth"] = wealth;
			Reply reply = change("battle_start", playerDiff);
			reply.later = new JsonArray(makeEvent("battle_started", diff("battle", new JsonObject())));
			return reply;
		}

		private Reply pvpBuildingBattleFinish(string id, JsonObject state, bool win)
		{
			string type = (string) World.at(state, "battle_params.ident");
			JsonObject building = buildingData(type);
			JsonObject template = dataFile("pvp_buildings.json")[type] as JsonObject;
			JsonObject buildingDiff = new JsonObject();
			buildingDiff["stats"] = new JsonObject
			{
				["attacks"] = number(World.at(building, "stats.attacks")) + 1,
				["captures"] = number(World.at(building, "stats.captures")) + (win ? 1 : 0),
			};
			if (win)
			{
				JsonObject heroes = World.at(_world.player, "heroes.by_id") as JsonObject;
				buildingDiff["owner"] = new JsonObject {["id"] = long.Parse(_world.uid)};
				buildingDiff["troops"] = new JsonArray(((JsonArray) World.at(_world.player, "heroes.team")).Select(x => (JsonNode) new JsonObject
				{
					["id"] = World.copy(heroes[(string) x]["id"]),
					["l"] = World.copy(heroes[(string) x]["l"]),
				}).ToArray());
				buildingDiff["time_left_until_reward"] = Math.Max(0, number(building["time_left_until_reward"]) - number(template["skip_time"]));
			}
			JsonObject playerDiff = diff("-battle", diff(id, null));
			playerDiff["pvp_buildings"] = diff("by_id", diff(type, diff("building_data", buildingDiff)));
			return change("battle_finish", playerDiff);
		}
	}
}
