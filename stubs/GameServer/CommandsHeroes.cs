// Heroes, gear, hero tasks and the mercenary market: upgrade, stamina recovery skip, gear on a slot, a gem or book off its slot,
// task run, skip and claim, hire, prepare, rent, claim.
// The heroes' levels and prices are read from the game's data files (files/heroes/<id>.json, files/heroes.json, files/mercenary.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private JsonObject playerHero(string id)
		{
			return World.at(_world.player, "heroes.by_id") is JsonObject byId ? byId[id ?? ""] as JsonObject : null;
		}

		private static int integer(JsonNode node)
		{
			return node == null ? 0 : (int) Math.Round(World.number(node));
		}

		private int gold { get { return integer(World.at(_world.player, "wealth.gold")); } }

		// level l -> l + 1: the exp between the two levels and the next level's price are spent
		[Message("hero_upgrade")]
		private Reply heroUpgrade(JsonObject data)
		{
			string id = str(data, "id");
			JsonObject hero = playerHero(id);
			if (hero == null)
			{
				return Reply.error("hero_not_found", id);
			}
			JsonArray levels = (JsonArray) dataFile("heroes/" + id + ".json")["levels"];
			int level = integer(hero["l"]);
			if (level + 1 >= levels.Count)
			{
				return Reply.error("max_level", id);
			}
			int exp = integer(levels[level + 1]["exp"]) - integer(levels[level]["exp"]);
			int price = integer(World.at((JsonObject) levels[level + 1], "price.gold"));
			if (integer(hero["exp"]) < exp)
			{
				return Reply.error("not_enough_exp", id);
			}
			if (gold < price)
			{
				return Reply.error("not_enough_gold", id);
			}
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, new JsonObject {["l"] = level + 1, ["-exp"] = exp})));
			playerDiff["wealth"] = diff("-gold", price);
			return change("hero_upgrade", playerDiff);
		}

		// enhancement e -> e + 1 (heroes.json "enhance" "level_<e+1>"): its hero level requirement met, its price in the currency
		// for the hero's rarity paid (prices are listed by rarity in the client's order, as "stamina" "maximum" lists them)
		[Message("hero_enhance")]
		private Reply heroEnhance(JsonObject data)
		{
			string id = str(data, "id");
			string currency = str(data, "currency");
			JsonObject hero = playerHero(id);
			if (hero == null)
			{
				return Reply.error("hero_not_found", id);
			}
			JsonObject heroes = dataFile("heroes.json");
			int enhancement = integer(hero["enhancement"]);
			JsonObject next = World.at(heroes, "enhance.level_" + (enhancement + 1)) as JsonObject;
			if (next == null)
			{
				return Reply.error("max_enhancement", id);
			}
			foreach (JsonNode req in (JsonArray) next["reqs"])
			{
				if ((string) req[0] == "hero_level" && integer(hero["l"]) < integer(req[2]))
				{
					return Reply.error("hero_level_too_low", string.Format("{0} needs level {1}", id, integer(req[2])));
				}
			}
			int index = rarityIndex(id);
			JsonArray price = World.at(next, "price.data." + currency) is JsonArray prices ? (JsonArray) prices[index] : null;
			if (price == null)
			{
				return Reply.error("bad_currency", currency);
			}
			if (integer(World.at(_world.player, "wealth." + (string) price[0])) < integer(price[1]))
			{
				return Reply.error("not_enough_" + (string) price[0], id);
			}
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, diff("enhancement", enhancement + 1))));
			playerDiff["wealth"] = diff("-" + (string) price[0], integer(price[1]));
			return change("hero_enhance", playerDiff);
		}

		// the hero's stamina is full again: free once (the player's flag not_free_skip_stamina says it is used), then for premium at
		// the client's price (HeroCollectionModel.skipRecoverPrice)
		[Message("hero_skip_time_free")]
		private Reply heroSkipTimeFree(JsonObject data)
		{
			if (integer(World.at(_world.player, "flags.not_free_skip_stamina")) == 1)
			{
				return Reply.error("free_skip_used", str(data, "id"));
			}
			return staminaSkip("hero_skip_time_free", str(data, "id"), true);
		}

		[Message("hero_skip_time")]
		private Reply heroSkipTime(JsonObject data)
		{
			return staminaSkip("hero_skip_time", str(data, "id"), false);
		}

		private Reply staminaSkip(string name, string id, bool free)
		{
			JsonObject hero = playerHero(id);
			int max = hero == null ? 0 : maxStamina(id);
			if (hero == null || integer(hero["stamina"]) >= max)
			{
				return Reply.error("nothing_to_skip", id);
			}
			int price = free ? 0 : skipRecoverPrice(id, hero, max);
			if (integer(World.at(_world.player, "wealth.premium")) < price)
			{
				return Reply.error("not_enough_premium", id);
			}
			JsonObject heroDiff = new JsonObject {["stamina"] = max, ["stamina_timestamp"] = 0, ["stamina_left"] = 0};
			if ((string) hero["status"] == "recovery")
			{
				heroDiff["status"] = "open";
			}
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, heroDiff)));
			playerDiff[free ? "flags" : "wealth"] = free ? diff("not_free_skip_stamina", 1) : diff("-premium", price);
			return change(name, playerDiff);
		}

		// the hero's own stamina, else its rarity's (heroes.json "stamina" "maximum"), as GOHeroFactory gives MaxStamina
		private static int maxStamina(string heroId)
		{
			JsonObject template = dataFile("heroes/" + heroId + ".json");
			int own = integer(World.at(template, "parameters.stamina"));
			return own != 0 ? own : integer(World.at(dataFile("heroes.json"), "stamina.maximum." + (string) template["rarity"]));
		}

		// none while the rest of the recovery is within the free time; else the price for the hero's weight, its share of a full
		// recovery, between the min and max prices
		private int skipRecoverPrice(string heroId, JsonObject hero, int max)
		{
			JsonObject stamina = (JsonObject) dataFile("heroes.json")["stamina"];
			int cost = integer(stamina["battle_cost"]);
			int part = integer(stamina["restore_time"]);
			long next = (string) hero["status"] == "on_duty" ? (long) World.number(hero["stamina_left"] ?? 0) : (long) World.number(hero["stamina_timestamp"] ?? 0) - now;
			long left = next + ((max - integer(hero["stamina"])) / cost - 1) * part;
			if (left <= integer(stamina["free_time_left"]))
			{
				return 0;
			}
			double minPrice = World.number(stamina["min_price"]);
			double maxPrice = World.number(stamina["max_price"]);
			double price = (maxPrice - minPrice) / World.number(stamina["hero_w_shrink_coef"]) * Math.Pow(heroWeight(heroId, integer(hero["l"])) - World.number(stamina["hero_min_weight"]), World.number(stamina["hero_w_increases_coef"])) + minPrice;
			return (int) Math.Ceiling(Math.Max(minPrice, Math.Min(maxPrice, price * left / (max / cost * part))));
		}

		// an item of the inventory ("id:tier") goes on the hero's slot that asks for it at the hero's gear level
		[Message("hero_add_gear")]
		private Reply heroAddGear(JsonObject data)
		{
			string id = str(data, "id");
			string item = str(data, "gear_id");
			int slot = data["slot"] == null ? -1 : (int) data["slot"];
			JsonObject hero = playerHero(id);
			if (hero == null || !(hero["gear"] is JsonArray gear) || slot < 0 || slot >= gear.Count)
			{
				return Reply.error("bad_arguments", id + " slot " + slot);
			}
			JsonObject wanted = (JsonObject) gear[slot];
			if ((string) wanted["item_id"] + ":" + integer(wanted["tier"]) != item)
			{
				return Reply.error("wrong_gear", string.Format("slot {0} of {1} at gear level {2} takes {3}:{4}, not {5}", slot, id, integer(hero["gear_level"]), wanted["item_id"], wanted["tier"], item));
			}
			if (integer(wanted["equipped"]) == 1)
			{
				return Reply.error("slot_taken", id + " slot " + slot);
			}
			if (integer(World.at(_world.player, "inventory.by_type.gear." + item)) < 1)
			{
				return Reply.error("not_in_inventory", item);
			}
			JsonArray newGear = (JsonArray) World.copy(gear);
			newGear[slot]["equipped"] = 1;
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, diff("gear", newGear))));
			playerDiff["inventory"] = diff("by_type", diff("gear", diff(item, integer(World.at(_world.player, "inventory.by_type.gear." + item)) - 1)));
			return change("hero_add_gear", playerDiff);
		}

		// a gem or book taken off the hero's slot ("extract": back to the inventory, "destroy": gone) for its tier's price
		// (gear.json "extract_price", "destroy_price"); the slot is empty
		[Message("hero_remove_gear")]
		private Reply heroRemoveGear(JsonObject data)
		{
			string id = str(data, "id");
			string list = str(data, "gear_type") == "gear_gem" ? "gems" : str(data, "gear_type") == "gear_skillbook" ? "skillbooks" : null;
			bool extract = str(data, "mode") == "gear_extract";
			int slot = data["slot"] == null ? -1 : (int) data["slot"];
			JsonObject hero = playerHero(id);
			if (hero == null || list == null || !(hero[list] is JsonArray items) || slot < 0 || slot >= items.Count || integer(items[slot]["equipped"]) != 1)
			{
				return Reply.error("bad_arguments", id + " slot " + slot);
			}
			string item = (string) items[slot]["item_id"] + ":" + integer(items[slot]["tier"]);
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> price in World.at(dataFile("gear.json"), (string) items[slot]["item_id"] + ".tier." + integer(items[slot]["tier"]) + (extract ? ".extract_price" : ".destroy_price")) as JsonObject ?? new JsonObject())
			{
				if (integer(World.at(_world.player, "wealth." + price.Key)) < integer(price.Value))
				{
					return Reply.error("not_enough_" + price.Key, id);
				}
				wealth["-" + price.Key] = integer(price.Value);
			}
			JsonArray newItems = (JsonArray) World.copy(items);
			newItems[slot] = new JsonObject {["item_id"] = "", ["tier"] = 0, ["equipped"] = 0};
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, diff(list, newItems))));
			if (extract)
			{
				playerDiff["inventory"] = diff("by_type", diff("gear", diff(item, integer(World.at(_world.player, "inventory.by_type.gear." + item)) + 1)));
			}
			playerDiff["wealth"] = wealth;
			return change("hero_remove_gear", playerDiff);
		}

		private int rarityIndex(string heroId)
		{
			string rarity = (string) dataFile("heroes/" + heroId + ".json")["rarity"];
			return new List<string>(((JsonObject) dataFile("heroes.json")["stamina"]["maximum"]).Select(x => x.Key)).IndexOf(rarity);
		}

		// an item of a tier made of its recipe's items (gear.json "tier" "<t>" "craft") for its price
		[Message("gear_craft")]
		private Reply gearCraft(JsonObject data)
		{
			string id = str(data, "id");
			string tier = str(data, "tier");
			JsonObject craft = World.at(dataFile("gear.json"), id + ".tier." + tier + ".craft") as JsonObject;
			if (craft == null)
			{
				return Reply.error("not_craftable", id + ":" + tier);
			}
			JsonObject gear = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> part in (JsonObject) craft["recipe"])
			{
				if (integer(World.at(_world.player, "inventory.by_type.gear." + part.Key)) < integer(part.Value))
				{
					return Reply.error("not_enough_items", part.Key);
				}
				// counts are sent as they become (the client's merge of "-key" drops a dictionary's key)
				gear[part.Key] = integer(World.at(_world.player, "inventory.by_type.gear." + part.Key)) - integer(part.Value);
			}
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> price in craft["price"] as JsonObject ?? new JsonObject())
			{
				if (integer(World.at(_world.player, "wealth." + price.Key)) < integer(price.Value))
				{
					return Reply.error("not_enough_" + price.Key, id);
				}
				wealth["-" + price.Key] = integer(price.Value);
			}
			string made = id + ":" + tier;
			gear[made] = integer(World.at(_world.player, "inventory.by_type.gear." + made)) + 1;
			JsonObject playerDiff = diff("inventory", diff("by_type", diff("gear", gear)));
			playerDiff["wealth"] = wealth;
			return change("gear_craft", playerDiff);
		}

		// a hero with every slot filled goes to the next gear level (heroes_gear.json): its price by rarity (heroes.json "gear"),
		// the new level's empty slots
		[Message("hero_fuse")]
		private Reply heroFuse(JsonObject data)
		{
			string id = str(data, "id");
			JsonObject hero = playerHero(id);
			if (hero == null)
			{
				return Reply.error("hero_not_found", id);
			}
			int level = integer(hero["gear_level"]);
			JsonObject next = World.at(dataFile("heroes_gear.json"), id + ".tier." + (level + 1)) as JsonObject;
			JsonArray price = World.at(dataFile("heroes.json"), "gear.price.data." + (level + 1)) is JsonArray prices ? (JsonArray) prices[rarityIndex(id)] : null;
			if (next == null || price == null)
			{
				return Reply.error("max_gear_level", id);
			}
			foreach (JsonNode slot in hero["gear"] as JsonArray ?? new JsonArray())
			{
				if (integer(slot["equipped"]) != 1)
				{
					return Reply.error("gear_not_complete", id);
				}
			}
			if (integer(World.at(_world.player, "wealth." + (string) price[0])) < integer(price[1]))
			{
				return Reply.error("not_enough_" + (string) price[0], id);
			}
			JsonArray slots = new JsonArray();
			foreach (JsonNode slot in (JsonArray) next["slots"])
			{
				slots.Add(new JsonObject {["item_id"] = World.copy(slot["item_id"]), ["tier"] = World.copy(slot["tier"]), ["equipped"] = 0});
			}
			JsonObject playerDiff = diff("heroes", diff("by_id", diff(id, new JsonObject {["gear_level"] = level + 1, ["gear"] = slots})));
			playerDiff["wealth"] = diff("-" + (string) price[0], integer(price[1]));
			return change("hero_fuse", playerDiff);
		}

		private JsonObject heroTask(string id)
		{
			return World.at(_world.player, "hero_tasks.active") is JsonObject active ? active[id ?? ""] as JsonObject : null;
		}

		// the team goes on duty until the task's end
		[Message("hero_task_run")]
		private Reply heroTaskRun(JsonObject data)
		{
			string id = str(data, "task_id");
			JsonObject task = heroTask(id);
			JsonArray team = data["team"] as JsonArray ?? new JsonArray();
			if (task == null || (string) task["status"] != "open")
			{
				return Reply.error("task_not_open", id);
			}
			JsonObject heroes = new JsonObject();
			foreach (JsonNode member in team)
			{
				JsonObject hero = playerHero((string) member);
				if (hero == null || (hero["status"] != null && (string) hero["status"] != "open" && (string) hero["status"] != "available"))
				{
					return Reply.error("hero_not_available", (string) member);
				}
				heroes[(string) member] = new JsonObject {["status"] = "on_duty"};
			}
			if (team.Count < ((JsonArray) task["team"]).Count)
			{
				return Reply.error("team_incomplete", id);
			}
			JsonObject taskDiff = new JsonObject {["status"] = "run", ["=run_team"] = World.copy(team), ["ending_at"] = now + integer(task["duration"])};
			JsonObject playerDiff = diff("hero_tasks", diff("active", diff(id, taskDiff)));
			playerDiff["heroes"] = diff("by_id", heroes);
			return change("hero_task_run", playerDiff);
		}

		// a running task's time skipped for its skip cost in its skip currency: it is complete
		[Message("hero_task_skip_time")]
		private Reply heroTaskSkip(JsonObject data)
		{
			string id = str(data, "task_id");
			JsonObject task = heroTask(id);
			if (task == null || (string) task["status"] != "run" || (bool?) task["is_skippable"] != true)
			{
				return Reply.error("task_not_running", id);
			}
			string currency = (string) task["skip_currency"];
			int price = (int) Math.Ceiling(World.number(task["skip_cost"]));
			if (integer(World.at(_world.player, "wealth." + currency)) < price)
			{
				return Reply.error("not_enough_" + currency, id);
			}
			JsonObject playerDiff = diff("hero_tasks", diff("active", diff(id, new JsonObject {["status"] = "complete", ["ending_at"] = now})));
			playerDiff["wealth"] = diff("-" + currency, price);
			return change("hero_task_skip_time", playerDiff);
		}

		// a task whose time is over gives its base rewards; its team is free again
		[Message("hero_task_claim_rewards")]
		private Reply heroTaskClaim(JsonObject data)
		{
			string id = str(data, "task_id");
			JsonObject task = heroTask(id);
			if (task == null || (string) task["status"] == "open" || ((string) task["status"] == "run" && (long) task["ending_at"] > now))
			{
				return Reply.error("task_not_complete", id);
			}
			JsonObject playerDiff = diff("hero_tasks", diff("-active", diff(id, null)));
			JsonObject heroes = new JsonObject();
			foreach (JsonNode member in task["run_team"] as JsonArray ?? new JsonArray())
			{
				heroes[(string) member] = new JsonObject {["status"] = "open"};
			}
			playerDiff["heroes"] = diff("by_id", heroes);
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> reward in (JsonObject) task["base_rewards"])
			{
				wealth["+" + reward.Key] = World.copy(reward.Value);
			}
			playerDiff["wealth"] = wealth;
			return change("hero_task_claim_rewards", playerDiff);
		}

		// (the mercenary messages carry their fields in "args")
		private JsonObject market { get { return _world.section("market"); } }

		private static double heroWeight(string heroId, int level)
		{
			JsonArray levels = (JsonArray) dataFile("heroes/" + heroId + ".json")["levels"];
			return (double) levels[Math.Min(level, levels.Count - 1)]["weight"];
		}

		// short keys "holder:hero:weight:price:level" of the market's heroes whose weight is in the market's range
		[Message("mercenary_list_to_rent")]
		private Reply mercenaryListToRent(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			string marketId = str(data, "market_ident");
			JsonArray reqs = (JsonArray) World.at(dataFile("mercenary.json"), "markets." + marketId + ".hero_reqs");
			if (reqs == null)
			{
				return Reply.error("market_not_found", marketId);
			}
			JsonObject list = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> holder in market[marketId] as JsonObject ?? new JsonObject())
			{
				foreach (KeyValuePair<string, JsonNode> merc in (JsonObject) holder.Value)
				{
					int level = integer(merc.Value["hero"]["l"]);
					double weight = heroWeight(merc.Key, level);
					if (weight < integer(reqs[0]) || (reqs[1] != null && weight >= integer(reqs[1])))
					{
						continue;
					}
					list[string.Format("{0}:{1}:{2}:{3}:{4}", holder.Key, merc.Key, (int) weight, integer(merc.Value["rent_price"]), level)] = 1;
				}
			}
			return change("mercenary_list_to_rent", diff("mercenary", diff("markets", diff(marketId, diff("=list_to_rent", list)))));
		}

		private JsonObject marketMerc(string holderId, string heroId, out string marketId)
		{
			foreach (KeyValuePair<string, JsonNode> aMarket in market)
			{
				if (World.at((JsonObject) aMarket.Value, holderId + "." + heroId) is JsonObject merc)
				{
					marketId = aMarket.Key;
					return merc;
				}
			}
			marketId = null;
			return null;
		}

		[Message("mercenary_get_info")]
		private Reply mercenaryGetInfo(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			JsonObject info = new JsonObject();
			foreach (JsonNode pair in data["mercs"] as JsonArray ?? new JsonArray())
			{
				string holderId = str((JsonObject) pair, "holder_id");
				string heroId = str((JsonObject) pair, "hero_id");
				string marketId;
				JsonObject merc = marketMerc(holderId, heroId, out marketId);
				if (merc != null)
				{
					if (info[holderId] == null)
					{
						info[holderId] = new JsonObject();
					}
					info[holderId][heroId] = World.copy(merc);
				}
			}
			return change("mercenary_get_info", diff("mercenary", diff("merc_info", info)));
		}

		// count battles of a holder's hero at its rent price: the gold is paid, the hero joins the player's mercs until the event's end
		[Message("mercenary_hire")]
		private Reply mercenaryHire(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			string holderId = str(data, "holder_id");
			string heroId = str(data, "hero_id");
			int count = integer(data["count"]);
			int price = integer(data["price"]);
			string marketId;
			JsonObject merc = marketMerc(holderId, heroId, out marketId);
			JsonObject mercEvent = _world.player["merc_event"] as JsonObject;
			if (merc == null || mercEvent == null)
			{
				return Reply.error("merc_not_found", holderId + ":" + heroId);
			}
			JsonObject result;
			JsonObject playerDiff = new JsonObject();
			if (count < 1 || count > integer(merc["battles_left"]) || integer(mercEvent["hired"]) >= integer(mercEvent["hire_limit"]))
			{
				result = new JsonObject {["status"] = "error", ["message"] = "no_battles"};
			}
			else if (price != integer(merc["rent_price"]) * count || gold < price)
			{
				result = new JsonObject {["status"] = "error", ["message"] = "wrong_price"};
			}
			else
			{
				JsonObject hero = (JsonObject) World.copy(merc["hero"]);
				hero["expired_at"] = World.copy(mercEvent["expired_at"]);
				hero["status"] = "hire";
				hero["stamina"] = count * integer(dataFile("heroes.json")["stamina"]["battle_cost"]);
				playerDiff["mercs"] = diff(string.Format("{0}:{1}:{2}", mercEvent["id"], holderId, heroId), hero);
				playerDiff["merc_event"] = diff("+hired", 1);
				playerDiff["wealth"] = diff("-gold", price);
				market[marketId][holderId][heroId]["battles_left"] = integer(merc["battles_left"]) - count;
				result = new JsonObject {["status"] = "success"};
			}
			playerDiff["service_mercenary"] = diff("=result", result);
			return change("merc_hire", playerDiff);
		}

		// the fair price of a hero's battle, as the client's MathHelper.getRentRange: weight ^ hire_2 * hire_1 + hire_3; the holder may
		// ask within the holder range of it
		private int[] rentPrices(string heroId)
		{
			JsonObject hero = playerHero(heroId);
			JsonObject mercenary = dataFile("mercenary.json");
			JsonObject coefs = (JsonObject) mercenary["merc_coefs"];
			double fair = Math.Pow((int) heroWeight(heroId, integer(hero["l"])), (double) coefs["hire_2"]) * (double) coefs["hire_1"] + (double) coefs["hire_3"];
			JsonArray range = (JsonArray) mercenary["holder_coef_range"];
			return new[] { (int) Math.Ceiling(fair), (int) Math.Ceiling(fair * (double) range[0]), (int) Math.Ceiling(fair * (double) range[1]) };
		}

		[Message("mercenary_prepare")]
		private Reply mercenaryPrepare(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			string heroId = str(data, "hero_id");
			if (playerHero(heroId) == null)
			{
				return Reply.error("hero_not_found", heroId);
			}
			int[] prices = rentPrices(heroId);
			JsonObject result = new JsonObject {["status"] = "success", ["res"] = new JsonObject {["price"] = prices[0], ["price_range"] = new JsonArray(prices[1], prices[2])}};
			return events(makeEvent("merc_prepare", diff("service_mercenary", diff("=result", result))));
		}

		// the player's hero goes on the market of its weight for the rest of the event at the player's price
		[Message("mercenary_rent")]
		private Reply mercenaryRent(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			string heroId = str(data, "hero_id");
			int price = integer(data["user_price"]);
			JsonObject hero = playerHero(heroId);
			JsonObject mercEvent = _world.player["merc_event"] as JsonObject;
			if (hero == null || mercEvent == null || (string) hero["status"] == "serve" || (string) hero["status"] == "on_duty")
			{
				return Reply.error("hero_not_available", heroId);
			}
			JsonObject rentList = mercEvent["rent_list"] as JsonObject ?? new JsonObject();
			if (rentList.Count >= integer(mercEvent["rent_limit"]))
			{
				return Reply.error("rent_limit", heroId);
			}
			int[] prices = rentPrices(heroId);
			if (price < prices[1] || price > prices[2])
			{
				return Reply.error("wrong_price", string.Format("{0} is out of {1}..{2}", price, prices[1], prices[2]));
			}
			string marketId = null;
			double weight = heroWeight(heroId, integer(hero["l"]));
			foreach (KeyValuePair<string, JsonNode> aMarket in (JsonObject) dataFile("mercenary.json")["markets"])
			{
				JsonArray reqs = (JsonArray) aMarket.Value["hero_reqs"];
				if (weight >= integer(reqs[0]) && (reqs[1] == null || weight < integer(reqs[1])))
				{
					marketId = aMarket.Key;
				}
			}
			JsonObject info = new JsonObject
			{
				["market"] = marketId,
				["hire_count"] = 0,
				["price_range"] = new JsonArray(prices[1], prices[2]),
				["battles_left"] = integer(hero["stamina"]) / integer(dataFile("heroes.json")["stamina"]["battle_cost"]),
				["rent_price"] = price,
				["hero"] = World.copy(hero),
			};
			if (marketId != null)
			{
				JsonObject aMarket = market[marketId] as JsonObject ?? (JsonObject) (market[marketId] = new JsonObject());
				JsonObject holder = aMarket[_world.uid] as JsonObject ?? (JsonObject) (aMarket[_world.uid] = new JsonObject());
				holder[heroId] = World.copy(info);
			}
			JsonObject playerDiff = diff("merc_event", diff("rent_list", diff(heroId, info)));
			playerDiff["heroes"] = diff("by_id", diff(heroId, new JsonObject {["status"] = "serve"}));
			return change("mercenary_rent", playerDiff);
		}

		// a hero the player rents out gets a new price within its range; its market's offer follows
		[Message("mercenary_change_price")]
		private Reply mercenaryChangePrice(JsonObject message)
		{
			JsonObject data = (JsonObject) message["args"];
			string heroId = str(data, "hero_id");
			int price = integer(data["user_price"]);
			if (!(World.at(_world.player, "merc_event.rent_list." + heroId) is JsonObject rented))
			{
				return Reply.error("hero_not_rented", heroId);
			}
			JsonArray range = (JsonArray) rented["price_range"];
			if (price < integer(range[0]) || price > integer(range[1]))
			{
				return Reply.error("wrong_price", string.Format("{0} is out of {1}..{2}", price, integer(range[0]), integer(range[1])));
			}
			if (World.at(market, (string) rented["market"] + "." + _world.uid + "." + heroId) is JsonObject offer)
			{
				offer["rent_price"] = price;
			}
			return change("mercenary_change_price", diff("merc_event", diff("rent_list", diff(heroId, diff("rent_price", price)))));
		}

		// the reward of a finished event's rents is paid once
		[Message("mercenary_claim_reward")]
		private Reply mercenaryClaimReward(JsonObject data)
		{
			JsonObject reward = _world.player["merc_reward"] as JsonObject;
			if (reward == null || integer(reward["event_id"]) == 0)
			{
				return Reply.error("no_reward", "no finished event to claim");
			}
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in reward["reward"] as JsonObject ?? new JsonObject())
			{
				wealth["+" + item.Key] = World.copy(item.Value);
			}
			JsonObject playerDiff = diff("merc_reward", new JsonObject {["event_id"] = 0, ["=reward_detail"] = new JsonArray()});
			playerDiff["wealth"] = wealth;
			return change("mercenary_claim_reward", playerDiff);
		}
	}
}
