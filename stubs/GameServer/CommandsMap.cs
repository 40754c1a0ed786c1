// Stands in for the game's server: the map's missions, run by their templates (the data files missions/<id>.json that
// the client downloads). A mission's state is {id, level, active_episodes, finished_episodes, episodes}; a "submission"
// episode of a mission is a mission of its own (a region's encounter), started by mission_start(mission, episode).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private static JsonObject missionTemplate(string id)
		{
			return dataFile("missions/" + id + ".json");
		}

		private static bool has(JsonNode list, string item)
		{
			return list is JsonArray array && array.Any(x => (string) x == item);
		}

		// A mission started from its template: its initial episodes active, each battle episode with its enemy (the
		// episode's troop)
		private static JsonObject missionState(JsonObject template)
		{
			JsonObject episodes = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> episode in (template["episodes"] as JsonObject) ?? new JsonObject())
			{
				if (episode.Value["troop"] is JsonArray troop)
				{
					episodes[episode.Key] = new JsonObject {["level"] = World.copy(episode.Value["level"]), ["enemy"] = new JsonArray(troop.Select(enemyHero).ToArray())};
				}
			}
			return new JsonObject
			{
				["id"] = World.copy(template["id"]),
				["level"] = World.copy(template["level"]) ?? 1,
				["active_episodes"] = World.copy(template["initial_episodes"]) ?? new JsonArray(),
				["finished_episodes"] = new JsonArray(),
				["episodes"] = episodes,
			};
		}

		// A soldier of a troop (GOLevelSoldier) as a hero of an episode's enemy (GOMissionHero)
		private static JsonNode enemyHero(JsonNode soldier)
		{
			return new JsonObject
			{
				["id"] = World.copy(soldier["id"]),
				["l"] = World.copy(soldier["level"]),
				["enhancement"] = World.copy(soldier["enhancement"]),
				["gear_level"] = World.copy(soldier["gear_level"]),
				["gear"] = World.copy(soldier["gear"]),
				["gems"] = World.copy(soldier["gems"]),
				["skillbooks"] = World.copy(soldier["skillboks"]),
				["expired_at"] = -1,
			};
		}

		// Rewards of a template ({"gold": 150, "exp": 20}) as a change of the player
		private static void addRewards(JsonObject playerDiff, JsonNode rewards)
		{
			if (!(rewards is JsonObject items))
			{
				return;
			}
			foreach (KeyValuePair<string, JsonNode> item in items)
			{
				if (item.Key == "exp")
				{
					playerDiff["+exp"] = World.copy(item.Value);
				}
				else
				{
					JsonObject wealth = playerDiff["wealth"] as JsonObject ?? new JsonObject();
					wealth["+" + item.Key] = World.copy(item.Value);
					playerDiff["wealth"] = wealth;
				}
			}
		}

		// A region (no episode): the mission itself starts. An episode of an active mission: a submission starts as a mission
		// of its own and the episode becomes active in its parent
		[Message("mission_start")]
		private Reply mapMissionStart(JsonObject data)
		{
			string mission = str(data, "mission");
			string episode = str(data, "episode");
			JsonObject template = missionTemplate(mission);
			if (template == null)
			{
				return Reply.error("unknown_mission", mission);
			}
			if (episode == null)
			{
				if (activeMission(mission) != null)
				{
					return Reply.error("mission_already_active", mission);
				}
				return change("mission_start", diff("missions", diff("active", diff(mission, missionState(template)))));
			}

			JsonObject parent = activeMission(mission);
			JsonObject episodeTemplate = World.at(template, "episodes." + episode) as JsonObject;
			if (parent == null || episodeTemplate == null)
			{
				return Reply.error("mission_not_active", mission);
			}
			if (has(parent["finished_episodes"], episode))
			{
				return Reply.error("episode_finished", episode);
			}
			JsonObject active = new JsonObject();
			if (!has(parent["active_episodes"], episode))
			{
				active[mission] = new JsonObject {["+active_episodes"] = new JsonArray(episode)};
			}
			if ((string) episodeTemplate["type"] == "submission")
			{
				string submission = (string) episodeTemplate["submission_id"] ?? episode;
				JsonObject submissionTemplate = missionTemplate(submission);
				if (submissionTemplate == null)
				{
					return Reply.error("unknown_mission", submission);
				}
				if (activeMission(submission) != null)
				{
					return Reply.error("mission_already_active", submission);
				}
				active[submission] = missionState(submissionTemplate);
			}
			return change("mission_start", diff("missions", diff("active", active)));
		}

		// An action of an active episode (a chest opened, a battle won): the episode is finished, the action's next episodes
		// become active and its rewards are given
		[Message("mission_action")]
		private Reply mapMissionAction(JsonObject data)
		{
			string mission = str(data, "mission");
			string episode = str(data, "episode");
			string action = str(data, "action");
			JsonObject state = activeMission(mission);
			if (state == null)
			{
				return Reply.error("mission_not_active", mission);
			}
			if (!has(state["active_episodes"], episode))
			{
				return Reply.error("episode_not_active", episode);
			}
			JsonObject actionTemplate = World.at(missionTemplate(mission) ?? new JsonObject(), "episodes." + episode + ".actions." + action) as JsonObject;
			if (actionTemplate == null)
			{
				return Reply.error("unknown_action", action);
			}

			// "-" and "+" of one list in one diff: the episode leaves, then the next ones come
			JsonObject missionDiff = new JsonObject
			{
				["-active_episodes"] = new JsonArray(episode),
				["+active_episodes"] = new JsonArray(((actionTemplate["next"] as JsonArray) ?? new JsonArray()).Where(x => !has(state["active_episodes"], (string) x) && !has(state["finished_episodes"], (string) x)).Select(World.copy).ToArray()),
				["+finished_episodes"] = new JsonArray(episode),
			};
			JsonObject playerDiff = diff("missions", diff("active", diff(mission, missionDiff)));
			addRewards(playerDiff, actionTemplate["rewards"]);
			return change("mission_action", playerDiff);
		}

		// A mission is finished (or cancelled): it leaves the active ones; finished, it counts as finished and, as the episode
		// of the mission that holds it, finishes there and makes that episode's next ones active
		[Message("mission_finish")]
		private Reply mapMissionFinish(JsonObject data)
		{
			return mapMissionEnd("mission_finish", str(data, "mission"), true);
		}

		[Message("mission_cancel")]
		private Reply mapMissionCancel(JsonObject data)
		{
			return mapMissionEnd("mission_cancel", str(data, "mission"), false);
		}

		private Reply mapMissionEnd(string name, string mission, bool finished)
		{
			JsonObject state = activeMission(mission);
			if (state == null)
			{
				return Reply.error("mission_not_active", mission);
			}
			if (finished && state["active_episodes"] is JsonArray left && left.Count > 0)
			{
				return Reply.error("mission_not_complete", mission);
			}

			JsonObject missionsDiff = new JsonObject {["-active"] = diff(mission, null)};
			if (finished)
			{
				missionsDiff["finished"] = diff("+" + mission, 1);
				JsonObject active = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> parent in (JsonObject) World.at(_world.player, "missions.active"))
				{
					if (parent.Key != mission && has(parent.Value["active_episodes"], mission))
					{
						JsonNode next = World.at(missionTemplate(parent.Key) ?? new JsonObject(), "episodes." + mission + ".actions.finish.next");
						active[parent.Key] = new JsonObject
						{
							["-active_episodes"] = new JsonArray(mission),
							["+active_episodes"] = new JsonArray(((next as JsonArray) ?? new JsonArray()).Where(x => !has(parent.Value["active_episodes"], (string) x) && !has(parent.Value["finished_episodes"], (string) x)).Select(World.copy).ToArray()),
							["+finished_episodes"] = new JsonArray(mission),
						};
					}
				}
				if (active.Count > 0)
				{
					missionsDiff["active"] = active;
				}
			}
			JsonObject playerDiff = diff("missions", missionsDiff);
			// the nested mission of the player's running hunt finished: the hunt is won and its rewards wait for their claim
			string hunt = (string) World.at(_world.player, "thunt.active.ident");
			if (finished && (string) World.at(_world.player, "thunt.active.status") == "active" && dataFile("treasure_hunts/" + hunt + ".json") is JsonObject huntTemplate
				&& (string) huntTemplate["nested_mission_id"] == mission)
			{
				playerDiff["thunt"] = new JsonObject {["active"] = diff("status", "complete"), ["rewards"] = new JsonObject {["ident"] = hunt, ["rewards"] = World.copy(huntTemplate["rewards"])}};
			}
			return change(name, playerDiff);
		}

		// The battle with a PvP ship (battle_preview with the ship group's ident and the other player's id): its enemy is the
		// team of that player's ship among the player's pvp_ships
		private Reply pvpShipPreview(JsonObject data, JsonObject parameters)
		{
			string ident = str(parameters, "ident");
			string enemyId = str(parameters, "enemy_id");
			if (!(World.at(_world.player, "pvp_ships." + ident + ".active." + enemyId + ".team") is JsonArray team))
			{
				return Reply.error("pvp_ship_not_found", enemyId);
			}
			JsonObject preview = reward("battle_preview", "terms") ?? new JsonObject();
			preview["type"] = str(data, "type");
			preview["status"] = "preview";
			preview["enemy"] = World.copy(team);
			preview["battle_params"] = new JsonObject {["ident"] = ident, ["enemy_id"] = enemyId};
			return battleChange("battle_preview", string.Format("{0}-{1}-{2}", ident, enemyId, ++_battleCount), preview);
		}
	}
}
