// Quests of the stand-in: a node's client actions done moves the quest graph on (the quest documents of files/quests),
// a finished quest's rewards are claimed, the daily quests are restarted for premium.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private JsonObject currentQuest(string id)
		{
			return World.at(_world.player, "quests.current") is JsonObject current ? current[id ?? ""] as JsonObject : null;
		}

		private static bool hasClientActions(JsonObject phase, string state)
		{
			return phase[state] is JsonObject actions && actions["client"] is JsonArray list && list.Count > 0;
		}

		// A node's client actions are done: a node without goals is finished (its exit actions asked for), the nodes whose
		// "nodes has" requirements are met become active (their init actions asked for); all nodes finished finish the quest
		[Message("quest_node_actions_complete")]
		private Reply questNodeActionsComplete(JsonObject data)
		{
			string id = str(data, "id");
			string node = str(data, "node");
			JsonObject quest = currentQuest(id);
			JsonObject template = dataFile("quests/" + id + ".json");
			if (quest == null || template == null || !(quest["nodes"] is JsonObject nodes) || !(nodes[node ?? ""] is JsonObject state))
			{
				return Reply.error("quest_node_not_active", id + "/" + node);
			}

			JsonObject phases = (JsonObject) template["nodes"];
			JsonObject phase = (JsonObject) phases[node];
			string actions = (string) state["needs_client_actions"];
			JsonObject nodeDiff = new JsonObject {["-needs_client_actions"] = null};
			HashSet<string> finished = new HashSet<string>();
			foreach (KeyValuePair<string, JsonNode> item in nodes)
			{
				if ((string) item.Value["status"] == "finished")
					finished.Add(item.Key);
			}
			if (actions == "init" && phase["goals"] == null)
			{
				nodeDiff["status"] = "finished";
				if (hasClientActions(phase, "exit"))
					nodeDiff["needs_client_actions"] = "exit";
				finished.Add(node);
			}
			JsonObject nodesDiff = new JsonObject {[node] = nodeDiff};

			foreach (KeyValuePair<string, JsonNode> item in phases)
			{
				if (nodes.ContainsKey(item.Key) || !requiredNodesFinished((JsonObject) item.Value, finished))
					continue;
				JsonObject next = new JsonObject {["status"] = "active"};
				if (hasClientActions((JsonObject) item.Value, "init"))
					next["needs_client_actions"] = "init";
				nodesDiff[item.Key] = next;
			}

			JsonObject questDiff = new JsonObject {["nodes"] = nodesDiff};
			if (finished.Count == phases.Count)
				questDiff["status"] = "finished";
			return change("quest_node_actions_complete", diff("quests", diff("current", diff(id, questDiff))));
		}

		private static bool requiredNodesFinished(JsonObject phase, HashSet<string> finished)
		{
			if (!(phase["reqs"] is JsonArray reqs))
				return true;
			foreach (JsonNode req in reqs)
			{
				if (req is JsonArray r && (string) r[0] == "nodes")
				{
					foreach (JsonNode name in (JsonArray) r[2])
					{
						if (!finished.Contains((string) name))
							return false;
					}
				}
			}
			return true;
		}

		// The daily quests (tag "daily") start again from their first node, for quests.json's daily_refresh_price;
		// allowed while the player has the daily_quest_reset modifier, which it uses up
		[Message("quest_daily_restart")]
		private Reply questDailyRestart(JsonObject data)
		{
			if (!(World.at(_world.player, "quests.modifiers.daily_quest_reset") is JsonNode))
			{
				return Reply.error("quest_reset_not_allowed", "no daily_quest_reset modifier");
			}
			int price = (int) dataFile("quests.json")["daily_refresh_price"]["premium"];
			if ((int) World.at(_world.player, "wealth.premium") < price)
			{
				return Reply.error("not_enough_premium", price.ToString());
			}

			JsonObject current = new JsonObject();
			JsonObject completed = new JsonObject();
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "files", "quests"), "*.json"))
			{
				JsonObject template = JsonNode.Parse(File.ReadAllText(file)).AsObject();
				if (!(template["tags"] is JsonObject tags) || tags["daily"] == null)
					continue;
				string id = (string) template["id"];
				JsonObject nodes = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> phase in (JsonObject) template["nodes"])
				{
					nodes[phase.Key] = new JsonObject {["status"] = "active"};
					break;
				}
				current["=" + id] = new JsonObject {["status"] = "active", ["start_quest"] = now, ["nodes"] = nodes};
				completed[id] = null;
			}
			JsonObject quests = new JsonObject {["current"] = current, ["-completed"] = completed, ["-modifiers"] = diff("daily_quest_reset", null)};
			return change("quest_daily_restart", new JsonObject {["quests"] = quests, ["wealth"] = diff("-premium", price)});
		}
	}
}
