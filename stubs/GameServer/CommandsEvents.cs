// Stands in for the game's server, live events: the treasure hunt. Running an available hunt of the active event
// (its requirements met, no other hunt running) makes it the player's active hunt, starts its nested mission at its
// initial episodes and writes the player's team into the hunt's log.
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private JsonObject thunt { get { return _world.player["thunt"] as JsonObject; } }

		[Message("treasure_hunt_run")]
		private Reply treasureHuntRun(JsonObject data)
		{
			string ident = str(data, "ident");
			if (number(World.at(thunt, "event_active.expired_at")) <= now || World.at(thunt, "available." + ident) == null)
			{
				return Reply.error("treasure_hunt_not_available", ident);
			}
			if (World.at(thunt, "active.ident") != null && (string) World.at(thunt, "active.status") == "active")
			{
				return Reply.error("treasure_hunt_already_active", (string) World.at(thunt, "active.ident"));
			}
			JsonObject template = dataFile("treasure_hunts/" + ident + ".json");
			if (!requirementsMet(template))
			{
				return Reply.error("requirements_not_met", ident);
			}

			string missionId = (string) template["nested_mission_id"];
			JsonObject mission = dataFile("missions/" + missionId + ".json");
			JsonObject state = new JsonObject
			{
				["id"] = missionId,
				["mid"] = missionId,
				["level"] = World.copy(template["level"]) ?? 1,
				["active_episodes"] = World.copy(mission["initial_episodes"]) ?? new JsonArray(),
				["finished_episodes"] = new JsonArray(),
			};
			JsonObject entry = new JsonObject
			{
				["ident"] = ident,
				["user_id"] = _world.uid,
				["team"] = new JsonArray(),
			};
			foreach (JsonNode hero in World.at(_world.player, "heroes.team") as JsonArray ?? new JsonArray())
			{
				((JsonArray) entry["team"]).Add(new JsonObject {["id"] = (string) hero, ["l"] = World.copy(World.at(_world.player, "heroes.by_id." + (string) hero + ".l"))});
			}
			JsonObject playerDiff = new JsonObject
			{
				["thunt"] = new JsonObject {["active"] = new JsonObject {["ident"] = ident, ["status"] = "active"}, ["+log"] = new JsonArray(entry)},
				["missions"] = diff("active", diff(missionId, state)),
			};
			return change("treasure_hunt_run", playerDiff);
		}

		[Message("treasure_hunt_get_log")]
		private Reply treasureHuntGetLog(JsonObject data)
		{
			return events(makeEvent("treasure_hunt_get_log", diff("thunt", diff("log", World.copy(thunt["log"]) ?? new JsonArray()))));
		}
	}
}
