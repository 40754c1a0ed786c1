// Store, boosters and daily rewards of the stand-in: prices, drops and rewards come from the game's own data files
// (files/boosters.json, packs.json, daily_rewards.json, quests/<id>.json), the same ones the client downloads.
// Only in-game currency is taken: whatever has a store product id is paid for with real money and is never answered
// here (payment_check answers not_paid).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private static readonly string[] Currencies = {"gold", "premium", "vip_points", "battle_points", "autobattle_points", "clan_points", "tech_points"};
		private static readonly Random Dice = new Random();

		// The price as a wealth diff ("-gold": 1000), or null when the player has less than it asks
		private JsonObject charge(JsonNode price)
		{
			JsonObject wealth = new JsonObject();
			if (price is JsonObject)
			{
				foreach (KeyValuePair<string, JsonNode> item in (JsonObject) price)
				{
					double amount = World.number(item.Value);
					if (amount <= 0)
					{
						continue;
					}
					JsonNode has = World.at(_world.player, "wealth." + item.Key);
					if (has == null || World.number(has) < amount)
					{
						return null;
					}
					wealth["-" + item.Key] = amount;
				}
			}
			return wealth;
		}

		// Adds the items of a reward ({"gold": 5, "inventory": {"rum_barrel": 1}, "exp": 10}) to a player diff
		private static void grant(JsonObject playerDiff, JsonObject items)
		{
			foreach (KeyValuePair<string, JsonNode> item in items)
			{
				if (Currencies.Contains(item.Key))
				{
					JsonObject wealth = playerDiff["wealth"] as JsonObject ?? new JsonObject();
					playerDiff["wealth"] = wealth;
					wealth["+" + item.Key] = World.copy(item.Value);
				}
				else if (item.Key == "exp")
				{
					playerDiff["+exp"] = World.copy(item.Value);
				}
				else if (item.Key == "inventory" && item.Value is JsonObject)
				{
					JsonObject consumable = new JsonObject();
					foreach (KeyValuePair<string, JsonNode> thing in (JsonObject) item.Value)
					{
						consumable["+" + thing.Key] = World.copy(thing.Value);
					}
					playerDiff["inventory"] = diff("by_type", diff("consumable", consumable));
				}
			}
		}

		// The player's level follows the exp by settings.json "user_exp" (as GOUtils.expForPlayerLevel counts it), the VIP levels
		// follow vip_status.json (a level for each "level_reqs" entry met in turn by the player's wealth): a change that raises them sets
		// them, and a higher player level is followed by the "level_up" event
		private Reply changeLeveling(string name, JsonObject playerDiff)
		{
			JsonObject after = (JsonObject) World.copy(_world.player);
			World.apply(after, playerDiff);

			JsonObject userExp = (JsonObject) dataFile("settings.json")["user_exp"];
			int level = (int) World.number(after["level"]);
			while (expForLevel(userExp, level + 1) <= World.number(after["exp"]))
			{
				level++;
			}
			bool levelUp = level > (int) World.number(after["level"]);
			if (levelUp)
			{
				playerDiff["level"] = level;
			}

			JsonObject vipStatus = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> type in (JsonObject) dataFile("vip_status.json")["objects"])
			{
				int vip = ((JsonArray) type.Value["level_reqs"]).TakeWhile(reqs => ((JsonArray) reqs).All(req =>
					World.at(after, "wealth." + (string) req[0]) is JsonNode has && World.number(has) >= World.number(req[2]))).Count();
				if (vip > (int) World.number(World.at(after, "vip_status." + type.Key)))
				{
					vipStatus[type.Key] = vip;
				}
			}
			if (vipStatus.Count > 0)
			{
				playerDiff["vip_status"] = vipStatus;
			}

			Reply reply = change(name, playerDiff);
			if (levelUp)
			{
				reply.events.Add(makeEvent("level_up", new JsonObject()));
			}
			return reply;
		}

		private static double expForLevel(JsonObject userExp, int level)
		{
			if (World.at(userExp, "override." + level) is JsonNode fixedExp)
			{
				return World.number(fixedExp);
			}
			return World.number(userExp["base"]) * (level - 1) + World.number(userExp["step"]) * (long) ((Math.Pow(level, 3) - 7 * level) / 6 + 1);
		}

		// A booster for in-game currency goes to the player's boosters (the client opens it from there)
		[Message("booster_buy")]
		private Reply boosterBuy(JsonObject data)
		{
			string id = str(data, "id");
			JsonObject booster = dataFile("boosters.json")[id ?? ""] as JsonObject;
			if (booster == null)
			{
				return Reply.error("booster_not_found", id);
			}
			if (!string.IsNullOrEmpty((string) booster["product_id"]))
			{
				return Reply.error("not_paid", "booster '" + id + "' is sold for real money");
			}
			JsonObject wealth = charge(booster["price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", id);
			}
			JsonObject playerDiff = new JsonObject
			{
				["wealth"] = wealth,
				["inventory"] = diff("by_type", diff("booster", diff("+" + id, 1))),
			};
			return change("booster_buy", playerDiff);
		}

		// Opening takes one booster of the player and gives its drop: every entry of "all_of" and one of "one_of",
		// each "amount" = [min, max] cards of a hero of the player of the rarity named by its column
		[Message("booster_open")]
		private Reply boosterOpen(JsonObject data)
		{
			string id = str(data, "id");
			JsonNode count = World.at(_world.player, "inventory.by_type.booster." + id);
			if (count == null || World.number(count) < 1)
			{
				return Reply.error("booster_not_owned", id);
			}
			JsonObject booster = dataFile("boosters.json")[id] as JsonObject;
			if (booster == null)
			{
				return Reply.error("booster_not_found", id);
			}

			List<JsonObject> drops = new List<JsonObject>();
			if (booster["all_of"] is JsonArray allOf)
			{
				drops.AddRange(allOf.OfType<JsonObject>());
			}
			if (booster["one_of"] is JsonObject oneOf && oneOf.Count > 0)
			{
				drops.Add((JsonObject) oneOf.ElementAt(Dice.Next(oneOf.Count)).Value);
			}

			JsonObject cards = new JsonObject();
			JsonObject heroes = World.at(_world.player, "heroes.by_id") as JsonObject ?? new JsonObject();
			JsonObject heroesFile = dataFile("heroes.json");
			foreach (JsonObject drop in drops)
			{
				string rarity = (string) World.at(drop, "hero.hero_id.column_name");
				string[] ofRarity = heroes.Select(x => x.Key)
					.Where(x => rarity == null || (string) dataFile(Path.Combine((string) heroesFile["dir"], x + ".json"))["rarity"] == rarity)
					.ToArray();
				if (ofRarity.Length == 0)
				{
					continue;
				}
				JsonArray amount = (JsonArray) drop["amount"];
				int added = Dice.Next((int) World.number(amount[0]), (int) World.number(amount[1]) + 1);
				string hero = ofRarity[Dice.Next(ofRarity.Length)];
				int before = cards[hero] is JsonObject had ? (int) World.number(had["+exp"]) : 0;
				cards[hero] = new JsonObject {["+exp"] = before + added};
			}

			JsonObject playerDiff = new JsonObject
			{
				["inventory"] = diff("by_type", diff("booster", diff("-" + id, 1))),
				["heroes"] = diff("by_id", cards),
			};
			return change("booster_open", playerDiff);
		}

		// A current offer turned down for good (the deny-forever button of its last chance) leaves the player's offers
		[Message("offer_disable")]
		private Reply offerDisable(JsonObject data)
		{
			string id = str(args(data), "id");
			if (!(World.at(_world.player, "offers.current." + id) is JsonObject))
			{
				return Reply.error("offer_not_found", id);
			}
			return change("offer_disable", diff("offers", diff("-current", diff(id, null))));
		}

		// A pack for in-game currency: its price is taken and its items given; a pack of the "ship" category is the ship of its id
		// (tech_tree.json), bought as a new ship of the tech tree is
		[Message("pack_buy")]
		private Reply packBuy(JsonObject data)
		{
			string id = str(data, "id");
			JsonObject pack = World.at(dataFile("packs.json"), "objects." + id) as JsonObject;
			if (pack == null)
			{
				return Reply.error("pack_not_found", id);
			}
			if (!string.IsNullOrEmpty((string) pack["product_id"]))
			{
				return Reply.error("not_paid", "pack '" + id + "' is sold for real money");
			}
			bool ship = (string) World.at(pack, "client.category") == "ship";
			if (ship && (!(techTreeData[id] is JsonObject) || id == (string) techTree["ident"]))
			{
				return Reply.error("ship_not_available", id);
			}
			JsonObject wealth = charge(pack["price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", id);
			}
			JsonObject playerDiff = new JsonObject {["wealth"] = wealth};
			if (ship)
			{
				playerDiff["=tech_tree"] = newShip(id, wealth);
			}
			grant(playerDiff, (JsonObject) pack["items"]);
			return changeLeveling("pack_buy", playerDiff);
		}

		// Starting a daily reward: its price is taken, it is active for its duration, and its quest is finished at once
		// (its goal is owning the daily reward): the reward is there to claim
		[Message("daily_reward_buy")]
		private Reply dailyRewardBuy(JsonObject data)
		{
			string id = str(data, "value");
			JsonObject template = dataFile("daily_rewards.json")[id ?? ""] as JsonObject;
			if (template == null)
			{
				return Reply.error("daily_reward_not_found", id);
			}
			if (World.at(_world.player, "daily_rewards." + id + ".active") is JsonValue active && (bool) active)
			{
				return Reply.error("daily_reward_active", id);
			}
			JsonObject wealth = charge(template["price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", id);
			}
			string quest = (string) template["quest"];
			JsonObject playerDiff = new JsonObject
			{
				["wealth"] = wealth,
				["daily_rewards"] = diff(id, new JsonObject {["active"] = true, ["started_at"] = now, ["duration"] = World.copy(template["duration"])}),
				["quests"] = diff("current", diff(quest, new JsonObject {["status"] = "finished", ["nodes"] = new JsonObject(), ["start_quest"] = now})),
			};
			return change("daily_reward_buy", playerDiff);
		}

		// Claiming a finished quest gives its rewards once: the quest leaves the current ones for the completed ones, or, with a
		// "resurrected_cooldown", waits on cooldown to come back. A reward "stash_apply" (the cash-back) gives what the player's
		// stashes of those names hold (stash.by_name, filled by the buffs) and empties them
		[Message("quest_claim_rewards")]
		private Reply questClaimRewards(JsonObject data)
		{
			string id = str(data, "id");
			if (!(World.at(_world.player, "quests.current." + id + ".status") is JsonValue status) || (string) status != "finished")
			{
				return Reply.error("quest_not_finished", id);
			}
			JsonObject quest = dataFile(Path.Combine("quests", id + ".json"));
			JsonObject playerDiff = new JsonObject
			{
				["quests"] = new JsonObject {["-current"] = diff(id, null), ["completed"] = diff(id, now.ToString())},
			};
			if (quest["resurrected_cooldown"] is JsonNode cooldown)
			{
				playerDiff["quests"] = new JsonObject {["-current"] = diff(id, null), ["on_cooldown"] = diff(id, new JsonObject {["cooldown_at"] = now, ["cooldown_duration"] = World.copy(cooldown)})};
			}
			if (quest["rewards"] is JsonObject rewards)
			{
				grant(playerDiff, rewards);
				if (rewards["stash_apply"] is JsonArray stashes)
				{
					JsonObject stashed = new JsonObject(), emptied = new JsonObject();
					foreach (string name in stashes.Select(x => (string) x))
					{
						if (World.at(_world.player, "stash.by_name." + name) is JsonObject contents)
						{
							foreach (KeyValuePair<string, JsonNode> item in contents)
							{
								stashed[item.Key] = (stashed[item.Key] == null ? 0 : World.number(stashed[item.Key])) + World.number(item.Value);
							}
							emptied[name] = null;
						}
					}
					grant(playerDiff, stashed);
					if (emptied.Count > 0)
					{
						playerDiff["stash"] = diff("-by_name", emptied);
					}
				}
			}
			return changeLeveling("quest_claim_rewards", playerDiff);
		}

		// A subscription is bought for real money (never on the stand-in: the world holds one as the server does after a purchase):
		// while it runs, its day's rewards of subscriptions.json are accrued once a day, on the client's check of "subscriptions"
		// at the subscription's next accrual (CooldownsUpdateModel; "args": {"type"}); other checks change nothing
		[Message("check")]
		private Reply check(JsonObject message)
		{
			JsonObject data = message["args"] as JsonObject ?? new JsonObject();
			JsonObject accrued = new JsonObject();
			if (str(data, "type") == "subscriptions" && World.at(_world.player, "subscriptions.active") is JsonObject active)
			{
				foreach (KeyValuePair<string, JsonNode> subscription in active)
				{
					bool running = World.number(subscription.Value["expired_at"]) > now;
					bool due = World.number(subscription.Value["last_accure"]) + 86400 <= now;
					bool claimed = !(subscription.Value["rewards"] is JsonObject owed) || owed.Count == 0;
					if (running && due && claimed && dataFile("subscriptions.json")[subscription.Key] is JsonObject template)
					{
						accrued[subscription.Key] = new JsonObject {["=rewards"] = World.copy(template["rewards"]), ["last_accure"] = now};
					}
				}
			}
			return change("check", accrued.Count == 0 ? new JsonObject() : diff("subscriptions", diff("active", accrued)));
		}

		// Claiming a subscription's accrued rewards ("args": {"ident"}) gives them once: nothing is left to claim till its next day
		[Message("subscription_claim")]
		private Reply subscriptionClaim(JsonObject message)
		{
			string id = str((JsonObject) message["args"], "ident");
			if (!(World.at(_world.player, "subscriptions.active." + id + ".rewards") is JsonObject rewards) || rewards.Count == 0)
			{
				return Reply.error("subscription_nothing_to_claim", id);
			}
			JsonObject playerDiff = diff("subscriptions", diff("active", diff(id, diff("=rewards", new JsonObject()))));
			grant(playerDiff, (JsonObject) World.copy(rewards));
			return changeLeveling("subscription_claim", playerDiff);
		}
	}
}
