// The clan boss raid (GUIBossMediator: battle type "clan_event"): a battle against the stages of the clan's running boss
// event (files/clan_events/<ident>.json, one enemy set a stage); its finish adds the progress points of the stages beaten
// (enemy_set_killed) to the event's value and to the player's points ("diff") and attacks ("count") in the event's data.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private Reply clanBossPreview(JsonObject parameters)
		{
			string eventId = str(parameters, "event_id");
			JsonObject clanEvent = World.at(_world.player, "clan.events." + eventId) as JsonObject;
			if (clanEvent == null || (string) clanEvent["status"] != "open")
			{
				return Reply.error("clan_event_not_active", eventId);
			}
			JsonArray stages = dataFile("clan_events/" + (string) clanEvent["ident"] + ".json")["stages"].AsArray();
			string id = string.Format("boss-{0}-{1}", eventId, ++_battleCount);
			JsonObject preview = reward("battle_preview", "terms") ?? new JsonObject();
			preview["type"] = "clan_event";
			preview["status"] = "preview";
			preview["enemy_set"] = new JsonArray(stages.Select(x => World.copy(x["troops"])).ToArray());
			preview["battle_params"] = new JsonObject {["event_id"] = eventId};
			return battleChange("battle_preview", id, preview);
		}

		// the clan diff of a finished raid battle; null for other battles
		private JsonObject clanBossFinish(JsonObject battle, JsonObject data)
		{
			string eventId = (string) World.at(battle, "battle_params.event_id");
			JsonObject clanEvent = eventId == null ? null : World.at(_world.player, "clan.events." + eventId) as JsonObject;
			if (clanEvent == null)
			{
				return null;
			}
			JsonArray stages = dataFile("clan_events/" + (string) clanEvent["ident"] + ".json")["stages"].AsArray();
			long killed = number(data["params"][7][1]); // SMBattleFinish: [.., [is_flawless_victory, enemy_set_killed], ..]
			long points = stages.Take((int) killed).Sum(x => number(x["progress_points"]));
			JsonNode mine = World.at(clanEvent, "data." + _world.uid);
			JsonObject user = new JsonObject
			{
				["count"] = number(mine == null ? null : mine["count"]) + 1, ["diff"] = number(mine == null ? null : mine["diff"]) + points,
			};
			JsonObject eventDiff = new JsonObject {["value"] = number(clanEvent["value"]) + points, ["data"] = diff(_world.uid, user)};
			return diff("events", diff(eventId, eventDiff));
		}
	}
}
