// Hero battles: a battle of an active mission's episode is previewed (its enemy from the episode's state in the world),
// started, updated by steps and finished (a win finishes the episode and gives the world's reward) or cancelled.
// The battles live in the player's "battle" by id.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private int _battleCount;

		private JsonObject battle(string id)
		{
			return World.at(_world.player, "battle") is JsonObject battles ? battles[id ?? ""] as JsonObject : null;
		}

		private Reply battleChange(string name, string id, JsonObject battleDiff)
		{
			return change(name, diff("battle", diff(id, battleDiff)));
		}

		[Message("battle_preview")]
		private Reply battlePreview(JsonObject data)
		{
			if (str(data, "type") == "clan_war")
			{
				return clanWarPreview(data); // CommandsClanWar.cs
			}
			JsonObject parameters = data["params"] as JsonObject ?? new JsonObject();
			if (str(data, "type") == "tour")
				return tourPreview(parameters);
			if (str(data, "type") == "clan_event")
				return clanBossPreview(parameters); // CommandsClanBoss.cs
			if (str(data, "type") == "pvp_building")
				return pvpBuildingBattlePreview(parameters); // CommandsPvPBuilding.cs
			if (str(parameters, "enemy_id") != null)
			{
				return pvpShipPreview(data, parameters);
			}
			string mission = str(parameters, "mission");
			string episode = str(parameters, "episode");
			JsonObject state = activeMission(mission);
			if (state == null)
			{
				return Reply.error("mission_not_active", mission);
			}
			if (!(state["active_episodes"] is JsonArray active) || !active.Any(x => (string) x == episode))
			{
				return Reply.error("episode_not_active", episode);
			}
			if (!(World.at(state, "episodes." + episode + ".enemy") is JsonArray enemy))
			{
				return Reply.error("episode_without_enemy", episode);
			}

			string id = string.Format("{0}-{1}-{2}", mission, episode, ++_battleCount);
			JsonObject preview = reward("battle_preview", "terms") ?? new JsonObject();
			preview["type"] = str(data, "type");
			preview["status"] = "preview";
			preview["enemy"] = World.copy(enemy);
			preview["battle_params"] = new JsonObject {["mission"] = mission, ["episode"] = episode};
			return battleChange("battle_preview", id, preview);
		}

		[Message("battle_start")]
		private Reply battleStart(JsonObject data)
		{
			string id = str(data, "battle_id");
			JsonObject state = battle(id);
			if (state == null || (string) state["status"] != "preview")
			{
				return Reply.error("battle_not_found", id);
			}
			bool auto = World.at(data, "params.is_autobattle") is JsonNode flag && (int) flag == 1;
			JsonObject playerDiff = diff("battle", diff(id, new JsonObject {["status"] = "started", ["is_autobattle"] = auto ? 1 : 0}));
			if (auto && state["autobattle_price"] is JsonObject price)
			{
				foreach (KeyValuePair<string, JsonNode> item in price)
				{
					playerDiff[item.Key] = World.copy(item.Value);
				}
			}
			if (clanWarBattle(state, "start", false) is JsonObject war)
			{
				playerDiff["clan"] = war; // a clan war's battle (CommandsClanWar.cs)
			}
			if ((string) state["type"] == "pvp_building")
				return pvpBuildingBattleStart(state, playerDiff); // CommandsPvPBuilding.cs
			return change("battle_start", playerDiff);
		}

		// The step's counters (the finish's params without the reason) are kept with the battle
		[Message("battle_step_update")]
		private Reply battleStepUpdate(JsonObject data)
		{
			string id = str(data, "battle_id");
			if (battle(id) == null)
			{
				return Reply.error("battle_not_found", id);
			}
			return battleChange("battle_step_update", id, new JsonObject {["step"] = World.copy(data["params"])});
		}

		[Message("battle_finish")]
		private Reply battleFinish(JsonObject data)
		{
			string id = str(data, "battle_id");
			JsonObject state = battle(id);
			if (state == null || (string) state["status"] != "started")
			{
				return Reply.error("battle_not_found", id);
			}
			bool won = data["result"] != null && (int) data["result"] == 1;
			if ((string) state["type"] == "tour")
				return tourFinish(id, state, won);
			if ((string) state["type"] == "pvp_building")
				return pvpBuildingBattleFinish(id, state, won); // CommandsPvPBuilding.cs

			JsonObject playerDiff = diff("-battle", diff(id, null));
			if (clanWarBattle(state, "finish", won) is JsonObject war)
			{
				playerDiff["clan"] = war; // a clan war's battle (CommandsClanWar.cs)
				return change("battle_finish", playerDiff);
			}
			if (clanBossFinish(state, data) is JsonObject raid)
			{
				playerDiff["clan"] = raid; // a clan boss raid's battle (CommandsClanBoss.cs)
				return change("battle_finish", playerDiff);
			}
			if (won)
			{
				string mission = (string) World.at(state, "battle_params.mission");
				string episode = (string) World.at(state, "battle_params.episode");
				if (activeMission(mission) != null)
				{
					JsonObject missionDiff = new JsonObject {["-active_episodes"] = new JsonArray(episode), ["+finished_episodes"] = new JsonArray(episode)};
					playerDiff["missions"] = diff("active", diff(mission, missionDiff));
				}
				JsonObject prize = reward("battle_finish", episode);
				if (prize != null)
				{
					foreach (KeyValuePair<string, JsonNode> item in prize)
					{
						playerDiff[item.Key] = World.copy(item.Value);
					}
				}
			}
			return change("battle_finish", playerDiff);
		}

		[Message("battle_cancel")]
		private Reply battleCancel(JsonObject data)
		{
			string id = str(data, "battle_id");
			if (battle(id) == null)
			{
				return Reply.error("battle_not_found", id);
			}
			return change("battle_cancel", diff("-battle", diff(id, null)));
		}
	}
}
