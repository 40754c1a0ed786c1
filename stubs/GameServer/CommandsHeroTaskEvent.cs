// The event hero task (player.scheduler_events.coupling): a pair of the player's free heroes is prepared (its cards, time and skip
// cost from the world's "coupling" section), sent (both heroes in_love until its end), its time skipped for premium, and claimed
// after its end: a card drawn by its probability gives its hero the card's exp, the heroes are free again.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private JsonObject coupling { get { return World.at(_world.player, "scheduler_events.coupling") as JsonObject; } }

		private Reply couplingChange(string name, JsonObject couplingDiff)
		{
			return change(name, diff("scheduler_events", diff("coupling", couplingDiff)));
		}

		[Message("coupling_prepare")]
		private Reply couplingPrepare(JsonObject message)
		{
			JsonArray pair = (JsonArray) message["args"]["pair"];
			if (coupling == null || pair.Count != 2 || (string) pair[0] == (string) pair[1])
			{
				return Reply.error("coupling_bad_pair", pair.ToJsonString());
			}
			foreach (JsonNode id in pair)
			{
				JsonObject hero = playerHero((string) id);
				if (hero == null || (hero["status"] != null && (string) hero["status"] != "open" && (string) hero["status"] != "available"))
				{
					return Reply.error("hero_not_available", (string) id);
				}
			}
			JsonObject rules = _world.section("coupling");
			JsonObject info = new JsonObject
			{
				["pair"] = World.copy(pair),
				["reward"] = World.copy(rules["cards"]),
				["coupling_time"] = World.copy(rules["coupling_time"]),
				["skip_cost"] = World.copy(rules["skip_cost"]),
			};
			return couplingChange("coupling_prepare", diff("pairs", diff(pair[0] + ":" + pair[1], info)));
		}

		[Message("coupling_send")]
		private Reply couplingSend(JsonObject message)
		{
			string key = str((JsonObject) message["args"], "key");
			JsonObject info = coupling == null ? null : World.at(coupling, "pairs") is JsonObject pairs ? pairs[key ?? ""] as JsonObject : null;
			if (info == null || coupling["sended"] != null)
			{
				return Reply.error("coupling_not_prepared", key);
			}
			int duration = integer(info["coupling_time"]);
			JsonObject sended = new JsonObject
			{
				["key"] = key, ["pair"] = World.copy(info["pair"]), ["reward"] = World.copy(info["reward"]),
				["ending_at"] = now + duration, ["duration"] = duration, ["skip_cost"] = World.copy(info["skip_cost"]),
			};
			JsonObject heroes = new JsonObject();
			foreach (JsonNode id in (JsonArray) info["pair"])
			{
				heroes[(string) id] = new JsonObject {["status"] = "in_love"};
			}
			JsonObject playerDiff = diff("scheduler_events", diff("coupling", new JsonObject {["sended"] = sended, ["status"] = "run", ["reward"] = diff("pair", World.copy(info["pair"]))}));
			playerDiff["heroes"] = diff("by_id", heroes);
			return change("coupling_send", playerDiff);
		}

		// the rest of the time at skip_cost premium a second (at least 1)
		[Message("coupling_skip")]
		private Reply couplingSkip(JsonObject message)
		{
			JsonObject sended = coupling == null ? null : coupling["sended"] as JsonObject;
			long left = sended == null ? 0 : (long) World.number(sended["ending_at"]) - now;
			if (left <= 0)
			{
				return Reply.error("coupling_not_running", "nothing to skip");
			}
			int price = Math.Max(1, (int) Math.Ceiling(left * World.number(sended["skip_cost"])));
			if (integer(World.at(_world.player, "wealth.premium")) < price)
			{
				return Reply.error("not_enough_premium", price.ToString());
			}
			JsonObject playerDiff = diff("scheduler_events", diff("coupling", diff("sended", diff("ending_at", now))));
			playerDiff["wealth"] = diff("-premium", price);
			return change("coupling_skip", playerDiff);
		}

		[Message("coupling_claim")]
		private Reply couplingClaim(JsonObject message)
		{
			JsonObject sended = coupling == null ? null : coupling["sended"] as JsonObject;
			if (sended == null || (long) World.number(sended["ending_at"]) > now)
			{
				return Reply.error("coupling_not_complete", "the pair is not back yet");
			}
			// a card [hero, probability, exp] drawn by the probabilities
			double roll = new Random().NextDouble(), sum = 0;
			JsonArray card = null;
			foreach (JsonNode each in (JsonArray) sended["reward"])
			{
				card = (JsonArray) each;
				sum += double.Parse((string) card[1], System.Globalization.CultureInfo.InvariantCulture);
				if (roll < sum)
				{
					break;
				}
			}
			JsonObject heroes = new JsonObject();
			foreach (JsonNode id in (JsonArray) sended["pair"])
			{
				heroes[(string) id] = new JsonObject {["status"] = "open"};
			}
			if (heroes[(string) card[0]] is JsonObject cardHero)
			{
				cardHero["+exp"] = int.Parse((string) card[2]);
			}
			else
			{
				heroes[(string) card[0]] = diff("+exp", int.Parse((string) card[2]));
			}
			JsonObject next = (JsonObject) World.copy(coupling);
			next.Remove("sended");
			next.Remove("reward");
			next["pairs"] = new JsonObject();
			next["status"] = "active";
			JsonObject playerDiff = diff("scheduler_events", diff("=coupling", next));
			playerDiff["heroes"] = diff("by_id", heroes);
			return change("coupling_claim", playerDiff);
		}
	}
}
