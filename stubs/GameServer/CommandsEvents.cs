// Stands in for the game's server, live events: the treasure hunt. Running an available hunt of the active event
// (its requirements met, no other hunt running) makes it the player's active hunt, starts its nested mission at its
// initial episodes and writes the player's team into the hunt's log; the rewards of a hunt won are claimed once.
// The faction event (player.scheduler_events.faction): its check passes every milestone whose goals the counters reach,
// gives the milestone's reward and offers the tier's free reward of the last one passed; the claim gives that reward.
// The premium offer of the last milestone passed is bought once for its price.
using System.Collections.Generic;
using System.Linq;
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

		// The rewards of a hunt won (thunt.rewards) are given once
		[Message("treasure_hunt_claim_rewards")]
		private Reply treasureHuntClaimRewards(JsonObject data)
		{
			if (!(World.at(thunt, "rewards.rewards") is JsonObject rewards))
			{
				return Reply.error("treasure_hunt_nothing_to_claim", "no hunt's rewards wait");
			}
			JsonObject playerDiff = diff("-thunt", diff("rewards", null));
			grant(playerDiff, (JsonObject) World.copy(rewards));
			return changeLeveling("treasure_hunt_claim_rewards", playerDiff);
		}

		private JsonObject faction { get { return World.at(_world.player, "scheduler_events.faction") as JsonObject; } }

		// A reward ({"gold": 500}) as a wealth diff ({"+gold": 500})
		private static JsonObject wealthGain(JsonObject reward)
		{
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in reward ?? new JsonObject())
			{
				wealth["+" + item.Key] = World.copy(item.Value);
			}
			return wealth;
		}

		[Message("faction_event_check")]
		private Reply factionEventCheck(JsonObject data)
		{
			if (faction == null || number(faction["expired_at"]) <= now)
			{
				return Reply.error("faction_event_not_active", "no faction event runs");
			}
			JsonArray milestones = World.at(faction, "tier.milestones") as JsonArray ?? new JsonArray();
			int milestone = (int) number(faction["cur_milestone"]);
			JsonObject wealth = new JsonObject();
			JsonObject eventDiff = new JsonObject();
			for (; milestone < milestones.Count; milestone++)
			{
				JsonObject goals = (JsonObject) milestones[milestone];
				if (goals.Any(x => number(World.at(faction, "counters." + x.Key)) < number(x.Value["goal"])))
				{
					break;
				}
				foreach (KeyValuePair<string, JsonNode> goal in goals)
				{
					foreach (KeyValuePair<string, JsonNode> gain in wealthGain(goal.Value["reward"] as JsonObject))
					{
						wealth[gain.Key] = number(wealth[gain.Key]) + number(gain.Value);
					}
					goal.Value["done"] = true;
				}
				eventDiff["free_reward"] = World.copy(World.at(faction, "tier.rewards") is JsonArray rewards && milestone < rewards.Count ? rewards[milestone]["free"] : null);
			}
			eventDiff["cur_milestone"] = milestone;
			eventDiff["tier"] = diff("=milestones", World.copy(milestones));
			JsonObject playerDiff = diff("scheduler_events", diff("faction", eventDiff));
			playerDiff["wealth"] = wealth;
			return change("faction_event_check", playerDiff);
		}

		[Message("faction_event_claim")]
		private Reply factionEventClaim(JsonObject data)
		{
			if (!(faction?["free_reward"] is JsonObject reward))
			{
				return Reply.error("faction_event_nothing_to_claim", "no free reward is offered");
			}
			JsonObject playerDiff = diff("scheduler_events", diff("-faction", diff("free_reward", null)));
			playerDiff["wealth"] = wealthGain(reward);
			return change("faction_event_claim", playerDiff);
		}

		[Message("faction_event_buy_for_prem")]
		private Reply factionEventBuyForPrem(JsonObject data)
		{
			int milestone = (int) number(faction?["cur_milestone"]);
			JsonArray rewards = World.copy(World.at(faction ?? new JsonObject(), "tier.rewards")) as JsonArray;
			JsonObject offer = milestone > 0 && milestone <= (rewards?.Count ?? 0) ? rewards[milestone - 1]["offer_for_prem"] as JsonObject : null;
			if (offer == null || offer["is_buyed"] is JsonNode bought && (bool) bought)
			{
				return Reply.error("faction_event_nothing_to_buy", "no premium offer waits");
			}
			JsonObject wealth = charge(offer["price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", "faction_event_buy_for_prem");
			}
			foreach (KeyValuePair<string, JsonNode> gain in wealthGain(offer["reward"] as JsonObject))
			{
				wealth[gain.Key] = World.copy(gain.Value);
			}
			offer["is_buyed"] = true;
			JsonObject playerDiff = diff("scheduler_events", diff("faction", diff("tier", diff("=rewards", rewards))));
			playerDiff["wealth"] = wealth;
			return change("faction_event_buy_for_prem", playerDiff);
		}
	}
}
