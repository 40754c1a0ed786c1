// Stands in for the game's server, the ship's tech tree: unlocking and upgrading a buff of the current ship at the
// price and time of the level in tech_tree.json (levels: [[seconds, price], ...], level 0 the unlock), skipping the
// time for premium (settings.time_skip_minute_price_prem a minute, rounded up). A buff whose time has passed is
// finished at the next tech-tree message. A new ship is bought at its ship_price (the old ship's spent tech points
// refunded at settings.refund_coef); the ship's name is the player's to change.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private JsonObject _techTreeData;

		// A data file of the game (the "files" folder beside the world)
		private JsonObject techTreeData { get { return _techTreeData ?? (_techTreeData = dataFile("tech_tree.json")); } }

		private JsonObject techTree { get { return _world.player["tech_tree"] as JsonObject; } }

		// The template of a buff of the current ship, or null
		private JsonObject buffTemplate(string buff)
		{
			return World.at(techTreeData, (string) techTree["ident"] + ".buffs." + buff) as JsonObject;
		}

		private JsonArray buffLevel(string buff, int level)
		{
			return World.at(buffTemplate(buff), "levels") is JsonArray levels && level < levels.Count ? levels[level] as JsonArray : null;
		}

		// The player's value of a requirement's entity ("level", "hero_count", "total_hero_weight")
		private long entityValue(string entity)
		{
			JsonObject player = _world.player;
			switch (entity)
			{
				case "level": case "cmd_level": return number(player["level"]);
				case "hero_count": return World.at(player, "heroes.by_id") is JsonObject heroes ? heroes.Count : 0;
				case "total_hero_weight": return number(World.at(player, "heroes.total_hero_weight"));
			}
			return 0;
		}

		private bool requirementsMet(JsonObject template)
		{
			foreach (JsonNode req in template["reqs"] as JsonArray ?? new JsonArray())
			{
				long value = entityValue((string) req[0]);
				long wanted = number(req[2]);
				string op = (string) req[1];
				bool met = op == ">=" ? value >= wanted : op == ">" ? value > wanted : op == "<=" ? value <= wanted : op == "<" ? value < wanted : value == wanted;
				if (!met)
				{
					return false;
				}
			}
			return true;
		}

		// The buff in work (unlocking or updating) and its key, or null
		private JsonObject buffInWork(out string key)
		{
			foreach (string name in new[] { "unlocking_buff", "updating_buff" })
			{
				if (techTree[name] is JsonObject work && work["name"] != null)
				{
					key = name;
					return work;
				}
			}
			key = null;
			return null;
		}

		// The tech-tree diff that finishes the buff in work: unlocked, or one level up
		private JsonObject finishWork(string key, string buff)
		{
			JsonObject buffDiff = key == "unlocking_buff" ? new JsonObject {["status"] = "unlocked"} : new JsonObject {["+current_lvl"] = 1};
			return new JsonObject {["=" + key] = null, ["buffs"] = diff(buff, buffDiff)};
		}

		// Finishes the buff whose time has passed
		private void finishDueWork()
		{
			string key;
			JsonObject work = buffInWork(out key);
			if (work != null && number(work["activate_time"]) <= now)
			{
				World.apply(_world.player, diff("tech_tree", finishWork(key, (string) work["name"])));
			}
		}

		// Starts the work on a buff at its level's price and time; a level of no time is done at once
		private Reply startWork(string name, string key, string buff, int level)
		{
			JsonArray levelData = buffLevel(buff, level);
			if (levelData == null)
			{
				return Reply.error("buff_max_level", buff);
			}
			string busy;
			if (buffInWork(out busy) != null)
			{
				return Reply.error("tech_tree_busy", (string) techTree[busy]["name"]);
			}
			JsonObject wealth = charge(levelData[1]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", buff);
			}

			long seconds = number(levelData[0]);
			JsonObject treeDiff = seconds == 0 ? finishWork(key, buff) : diff(key, new JsonObject {["name"] = buff, ["activate_time"] = now + seconds});
			if (seconds == 0)
			{
				treeDiff.Remove("=" + key);
			}
			return change(name, new JsonObject {["wealth"] = wealth, ["tech_tree"] = treeDiff});
		}

		[Message("tech_tree_unlock_buff")]
		private Reply techTreeUnlockBuff(JsonObject data)
		{
			finishDueWork();
			string buff = (string) World.at(data, "args.buff");
			JsonObject template = buffTemplate(buff);
			if (template == null || !(World.at(techTree, "buffs." + buff) is JsonObject state) || (string) state["status"] != "locked")
			{
				return Reply.error("buff_not_locked", buff);
			}
			if (!requirementsMet(template))
			{
				return Reply.error("requirements_not_met", buff);
			}
			return startWork("tech_tree_unlock_buff", "unlocking_buff", buff, 0);
		}

		[Message("tech_tree_level_up")]
		private Reply techTreeLevelUp(JsonObject data)
		{
			finishDueWork();
			string buff = (string) World.at(data, "args.buff");
			if (buffTemplate(buff) == null || !(World.at(techTree, "buffs." + buff) is JsonObject state) || (string) state["status"] != "unlocked")
			{
				return Reply.error("buff_locked", buff);
			}
			if (number(state["current_lvl"]) >= number(state["max_level"]))
			{
				return Reply.error("buff_max_level", buff);
			}
			return startWork("tech_tree_level_up", "updating_buff", buff, (int) number(state["current_lvl"]) + 1);
		}

		// A new ship at its price (ship_price)
		[Message("tech_tree_buy_new_ship")]
		private Reply techTreeBuyNewShip(JsonObject data)
		{
			string ident = (string) World.at(data, "args.new_ident");
			if (ident == null || ident == "settings" || !(techTreeData[ident] is JsonObject ship) || ident == (string) techTree["ident"])
			{
				return Reply.error("ship_not_available", ident);
			}
			JsonObject wealth = charge(ship["ship_price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", ident);
			}
			return change("tech_tree_buy_new_ship", new JsonObject {["wealth"] = wealth, ["=tech_tree"] = newShip(ident, wealth)});
		}

		// The tech tree of a new ship: its buffs start locked at their first level; the tech points spent on the old ship's buff
		// levels (the level in work counted) come back at settings.refund_coef, rounded up, in the wealth diff
		private JsonObject newShip(string ident, JsonObject wealth)
		{
			finishDueWork();
			JsonObject ship = (JsonObject) techTreeData[ident];
			string inWork;
			JsonObject work = buffInWork(out inWork);
			long spent = 0;
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> buff in techTree["buffs"] as JsonObject ?? new JsonObject())
			{
				long level = number(buff.Value["current_lvl"]) + (inWork == "updating_buff" && (string) work["name"] == buff.Key ? 1 : 0);
				for (int i = (int) number(World.at(buffTemplate(buff.Key), "min_level")) + 1; i <= level; i++)
				{
					spent += number(buffLevel(buff.Key, i)?[1]?["tech_points"]);
				}
			}
			long refund = (long) Math.Ceiling(spent * World.number(World.at(techTreeData, "settings.refund_coef")));
			if (refund > 0)
			{
				wealth["+tech_points"] = refund;
			}

			JsonObject buffs = new JsonObject();
			foreach (System.Collections.Generic.KeyValuePair<string, JsonNode> buff in ship["buffs"] as JsonObject)
			{
				buffs[buff.Key] = new JsonObject {["current_lvl"] = number(buff.Value["min_level"]), ["max_level"] = number(buff.Value["max_level"]), ["status"] = "locked"};
			}
			return new JsonObject {["ident"] = ident, ["ship_name"] = World.copy(ship["ship_name"]), ["buffs"] = buffs};
		}

		[Message("tech_tree_change_name")]
		private Reply techTreeChangeName(JsonObject data)
		{
			string name = ((string) World.at(data, "args.new_name") ?? "").Trim();
			if (name == "")
			{
				return Reply.error("ship_name_empty", "the ship's name is empty");
			}
			return change("tech_tree_change_name", diff("tech_tree", diff("ship_name", name)));
		}

		[Message("tech_tree_skip_time")]
		private Reply techTreeSkipTime(JsonObject data)
		{
			string key;
			JsonObject work = buffInWork(out key);
			if (work == null)
			{
				return Reply.error("nothing_in_work", "no buff is being unlocked or upgraded");
			}
			long left = Math.Max(0, number(work["activate_time"]) - now);
			double perMinute = World.number(World.at(techTreeData, "settings.time_skip_minute_price_prem"));
			JsonObject wealth = charge(new JsonObject {["premium"] = (long) Math.Ceiling(perMinute / 60 * left)});
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", "premium");
			}
			return change("tech_tree_skip_time", new JsonObject {["wealth"] = wealth, ["tech_tree"] = finishWork(key, (string) work["name"])});
		}
	}
}
