// Stands in for the game's server: the clan shop, hero-card requests in the clan, the clan war and the league (SM* of
// Data.Server.Clan). Rules and limits come from the game's data file files/clans.json (league store slots, hero_request
// limits, cooldowns); the shop's products and the requests are in the player's state "clan" (world/clan.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		private static string dateText(long unixTime)
		{
			return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		// A product of the clan shop by its place: the clan's league opens only its "store_slots" first places
		[Message("clan_store_buy")]
		private Reply clanStoreBuy(JsonObject data)
		{
			int index = args(data)["product_idx"] == null ? -1 : (int) World.number(args(data)["product_idx"]);
			JsonArray products = World.at(_world.player, "clan.store.products") as JsonArray ?? new JsonArray();
			if (playerClan == null || index < 0 || index >= products.Count)
			{
				return Reply.error("clan_store_product_not_found", index.ToString());
			}
			JsonNode slots = World.at(dataFile("clans.json"), "league.leagues." + (string) playerClan["league"] + ".store_slots");
			if (slots != null && index >= World.number(slots))
			{
				return Reply.error("league_store_slots", index.ToString());
			}
			JsonObject wealth = charge(products[index]["price"]);
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", index.ToString());
			}
			JsonObject playerDiff = new JsonObject {["wealth"] = wealth};
			JsonObject item = (JsonObject) World.copy(products[index]["item"]);
			if (item["hero_exp"] is JsonObject cards)
			{
				item.Remove("hero_exp");
				JsonObject heroes = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> hero in cards)
				{
					heroes[hero.Key] = diff("+exp", World.copy(hero.Value));
				}
				playerDiff["heroes"] = diff("by_id", heroes);
			}
			grant(playerDiff, item);
			return change("clan_store_buy", playerDiff);
		}

		// A member asks his clan for cards of a hero; a new request waits for the "clan_hero_exp" cooldown of clans.json.
		// It asks for as many cards as one member may give to a request of the hero's rarity (hero_request.rarity)
		[Message("clan_init_hero_request")]
		private Reply clanInitHeroRequest(JsonObject data)
		{
			string hero = str(args(data), "hero_id");
			JsonNode cooldown = World.at(_world.player, "clan.cooldowns.clan_hero_exp");
			if (playerClan == null || !(World.at(_world.player, "heroes.by_id." + hero) is JsonObject))
			{
				return Reply.error("clan_request_not_allowed", hero);
			}
			if (cooldown != null && World.number(cooldown) > now)
			{
				return Reply.error("clan_request_cooldown", dateText((long) World.number(cooldown)));
			}
			JsonObject clans = dataFile("clans.json");
			string id = "hr" + now;
			JsonObject request = new JsonObject
			{
				["id"] = id, ["type"] = "clan_hero_exp", ["user_id"] = long.Parse(_world.uid), ["status"] = "open", ["created_at"] = now,
				["data"] = new JsonObject {["hero"] = hero, ["count"] = 0, ["goal"] = World.copy(World.at(clans, "hero_request.rarity." + heroRarity(hero) + ".limit")), ["info"] = new JsonObject()},
			};
			JsonObject clanDiff = new JsonObject
			{
				["requests"] = diff(id, request),
				["cooldowns"] = diff("clan_hero_exp", now + (long) World.number(World.at(clans, "cooldowns.clan_hero_exp"))),
			};
			return change("clan_init_hero_request", diff("clan", clanDiff));
		}

		private static string heroRarity(string hero)
		{
			return (string) dataFile(Path.Combine((string) dataFile("heroes.json")["dir"], hero + ".json"))["rarity"];
		}

		// A card of the player's own goes to a clanmate's open request: at most hero_request.limit cards in all per
		// limit_duration, and the rarity's limit per request; the request is done when it has its goal
		[Message("clan_donate_hero")]
		private Reply clanDonateHero(JsonObject data)
		{
			string id = str(args(data), "request_id");
			if (!(World.at(_world.player, "clan.requests." + id) is JsonObject request) || (string) request["status"] != "open"
				|| (string) request["type"] != "clan_hero_exp" || request["user_id"].ToJsonString() == _world.uid)
			{
				return Reply.error("clan_request_not_found", id);
			}
			string hero = (string) World.at(request, "data.hero");
			JsonNode cards = World.at(_world.player, "heroes.by_id." + hero + ".exp");
			if (cards == null || World.number(cards) < 1)
			{
				return Reply.error("clan_donate_no_cards", hero);
			}
			JsonObject clans = dataFile("clans.json");
			JsonObject limit = World.at(_world.player, "clan.requests_hero_storage.limit") as JsonObject ?? new JsonObject();
			JsonNode given = World.at(limit, "requests." + id);
			JsonNode expires = World.at(limit, "all.expired_at");
			bool fresh = expires == null || (string) expires == "" || DateTime.Parse((string) expires) < DateTime.UtcNow;
			int all = fresh ? 0 : (int) World.number(World.at(limit, "all.value"));
			if (all >= World.number(World.at(clans, "hero_request.limit")))
			{
				return Reply.error("clan_donate_limit", "all");
			}
			if (given != null && World.number(given) >= World.number(World.at(clans, "hero_request.rarity." + heroRarity(hero) + ".limit")))
			{
				return Reply.error("clan_donate_limit", heroRarity(hero));
			}

			int count = (int) World.number(World.at(request, "data.count")) + 1;
			JsonNode mine = World.at(request, "data.info." + _world.uid);
			JsonObject requestDiff = diff("data", new JsonObject {["count"] = count, ["info"] = diff(_world.uid, (mine == null ? 0 : (int) World.number(mine)) + 1)});
			if (count >= World.number(World.at(request, "data.goal")))
			{
				requestDiff["status"] = "apply";
				requestDiff["completed_at"] = dateText(now);
			}
			JsonObject limitDiff = new JsonObject
			{
				["all"] = new JsonObject {["value"] = all + 1, ["expired_at"] = fresh ? dateText(now + (long) World.number(World.at(clans, "hero_request.limit_duration"))) : (string) expires},
				["requests"] = diff(id, (given == null ? 0 : (int) World.number(given)) + 1),
			};
			JsonObject playerDiff = new JsonObject
			{
				["heroes"] = diff("by_id", diff(hero, diff("-exp", 1))),
				["clan"] = new JsonObject {["requests"] = requestChange(id, request, requestDiff), ["requests_hero_storage"] = diff("limit", limitDiff)},
			};
			return change("clan_donate_hero", playerDiff);
		}
			// The player's division as LeagueModel reads it (DivisionMessage): the clans of his clan's league in the order of
		// their score, each with its war and cooldowns
		private JsonObject leagueDivision()
		{
			JsonObject message = (JsonObject) World.copy(_world.league);
			string league = playerClan == null ? (string) World.at(message, "meta.league") : (string) playerClan["league"];
			string division = (string) World.at(message, "meta.division");
			((JsonObject) message["meta"])["league"] = league;
			JsonObject clans = new JsonObject();
			JsonArray order = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> clan in _world.clans.Where(x => (string) x.Value["league"] == league).OrderByDescending(x => World.number(x.Value["score"])))
			{
				JsonObject entry = (JsonObject) World.copy(clan.Value);
				entry.Remove("members");
				entry["id"] = int.Parse(clan.Key);
				entry["user_count"] = ((JsonObject) clan.Value["members"]).Count;
				entry["cooldowns"] = World.copy(clan.Value["cooldowns"]) ?? new JsonObject();
				clans[clan.Key] = entry;
				order.Add(int.Parse(clan.Key));
			}
			message["divisions"] = diff(division, new JsonObject {["league"] = league, ["order"] = order, ["clans"] = clans});
			return message;
		}

		// The leader (or first assistant) attacks a clan of his division: the war is prepared for the time chosen (between
		// clans.json war.min_prepared_time and max_prepared_time) for the price ClanWarStartWindow shows, taken from the stash.
		// A clan already at war is not attacked (service_clan.result "clans_on_war", as LeagueModel reads it)
		[Message("clan_init_war")]
		private Reply clanInitWar(JsonObject data)
		{
			string target = str(args(data), "clan_id");
			int time = args(data)["time"] == null ? 0 : (int) World.number(args(data)["time"]);
			JsonObject war = (JsonObject) dataFile("clans.json")["war"];
			string rank = rankOf(_world.uid);
			if (rank != "clan_leader" && rank != "clan_first_assistant")
			{
				return Reply.error("clan_no_rights", "only the leader and the first assistant start a war");
			}
			if (!(_world.clans[target ?? ""] is JsonObject enemy) || (string) enemy["league"] != (string) playerClan["league"] || target == playerClanId
				|| time < World.number(war["min_prepared_time"]) || time > World.number(war["max_prepared_time"]))
			{
				return Reply.error("clan_war_not_allowed", target);
			}
			if (playerClan["war"] != null || enemy["war"] != null)
			{
				return events(makeEvent("clan_init_war", clanResult("error", "clans_on_war")));
			}
			double cost = Math.Max(World.number(enemy["stash"]) * (World.number(war["clan_attack_coef_1"]) * Math.Pow(Math.Round(time / 60.0), World.number(war["clan_attack_coef_2"])) + World.number(war["clan_attack_coef_3"])),
				World.number(war["clan_attack_cost_min"]));
			int price = (int) Math.Round(cost);
			JsonNode stash = World.at(_world.player, "clan.stash.value");
			if (stash == null || World.number(stash) < price)
			{
				return events(makeEvent("clan_init_war", clanResult("error", "clan_stash_not_enough")));
			}

			long end = now + time;
			playerClan["war"] = new JsonObject {["target"] = target, ["ended_at"] = end, ["side"] = "attackers", ["status"] = "prepared"};
			enemy["war"] = new JsonObject {["target"] = playerClanId, ["ended_at"] = end, ["side"] = "defenders", ["status"] = "prepared"};
			playerClan["stash"] = World.number(stash) - price;
			JsonObject clanWar = new JsonObject
			{
				["attacker"] = playerClanId, ["defender"] = target, ["status"] = "prepared", ["started_at"] = dateText(now), ["ended_at"] = dateText(end),
				["data"] = new JsonObject {["attackers"] = warSide(playerClan, true), ["defenders"] = warSide(enemy, false)},
			};
			JsonObject playerDiff = clanResult("ok", null);
			playerDiff["clan"] = new JsonObject {["wars"] = diff("w" + now, clanWar), ["stash"] = diff("-value", price)};
			return change("clan_init_war", playerDiff);
		}

		// The members of a side of a war, every one afloat and not yet matched
		private static JsonObject warSide(JsonObject clan, bool attackers)
		{
			JsonObject users = new JsonObject();
			JsonArray vector = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> member in (JsonObject) clan["members"])
			{
				users[member.Key] = new JsonObject
				{
					["rank"] = World.copy(member.Value["rank"]), ["live"] = 1, ["on_battle"] = 0, ["is_attacker"] = attackers ? 1 : 0,
					["battles"] = 0, ["victory"] = 0, ["target"] = "0",
				};
				vector.Add(member.Key);
			}
			return new JsonObject {["users"] = users, ["vector"] = vector};
		}
			// The player's war in battle and the sides of it: his own first
		private JsonObject battleWar(out string id, out JsonObject mine, out JsonObject foes)
		{
			id = null;
			mine = foes = null;
			foreach (KeyValuePair<string, JsonNode> war in World.at(_world.player, "clan.wars") as JsonObject ?? new JsonObject())
			{
				if ((string) war.Value["status"] == "battle")
				{
					bool attacker = (string) war.Value["attacker"] == playerClanId;
					id = war.Key;
					mine = (JsonObject) World.at((JsonObject) war.Value, attacker ? "data.attackers" : "data.defenders");
					foes = (JsonObject) World.at((JsonObject) war.Value, attacker ? "data.defenders" : "data.attackers");
					return (JsonObject) war.Value;
				}
			}
			return null;
		}

		// A war battle's search (battle_preview of type clan_war): the player afloat meets the first foe afloat and free;
		// the foe's heroes are his team of the world's "teams". Answered as "clan_war_get_enemy", as BattleServer waits for it
		private Reply clanWarPreview(JsonObject data)
		{
			string warId = str(data["params"] as JsonObject ?? new JsonObject(), "war_id");
			string id;
			JsonObject mine, foes;
			JsonObject war = battleWar(out id, out mine, out foes);
			JsonObject me = mine == null ? null : World.at(mine, "users." + _world.uid) as JsonObject;
			if (war == null || id != warId || me == null || World.number(me["live"]) != 1 || (string) me["target"] != "0")
			{
				return Reply.error("clan_war_battle_not_allowed", warId);
			}
			KeyValuePair<string, JsonNode> foe = ((JsonObject) foes["users"]).FirstOrDefault(x => World.number(x.Value["live"]) == 1 && (string) x.Value["target"] == "0");
			if (foe.Key == null)
			{
				return Reply.error("clan_war_no_opponent", warId);
			}
			string battleId = string.Format("war-{0}-{1}", warId, ++_battleCount);
			JsonObject preview = new JsonObject
			{
				["type"] = "clan_war", ["status"] = "preview", ["enemy"] = World.copy(_world.section("teams")[foe.Key]),
				["battle_params"] = new JsonObject {["war_id"] = warId, ["rival_id"] = foe.Key},
			};
			JsonObject playerDiff = diff("battle", diff(battleId, preview));
			playerDiff["clan"] = warUsers(id, war, new Dictionary<string, JsonObject>
			{
				[_world.uid] = new JsonObject {["target"] = foe.Key, ["is_attacker"] = 1}, [foe.Key] = new JsonObject {["target"] = _world.uid, ["is_attacker"] = 0},
			});
			return change("clan_war_get_enemy", playerDiff);
		}

		// A change of users of a war (either side) as the player's "clan" diff
		private static JsonObject warUsers(string id, JsonObject war, Dictionary<string, JsonObject> changes)
		{
			JsonObject sides = new JsonObject();
			foreach (string side in new[] {"attackers", "defenders"})
			{
				JsonObject users = new JsonObject();
				foreach (KeyValuePair<string, JsonObject> user in changes.Where(x => World.at(war, "data." + side + ".users." + x.Key) != null))
				{
					users[user.Key] = World.copy(user.Value);
				}
				sides[side] = diff("users", users);
			}
			return diff("wars", diff(id, diff("data", sides)));
		}

		// The war battle of the player: its start puts both ships in battle; its finish sinks the loser and, with the last
		// ship of a side sunk, ends the war for the other side; a cancel before the start frees both
		private JsonObject clanWarBattle(JsonObject battle, string step, bool won)
		{
			string id;
			JsonObject mine, foes;
			JsonObject war = battleWar(out id, out mine, out foes);
			string rival = (string) World.at(battle, "battle_params.rival_id");
			if (war == null || rival == null)
			{
				return null;
			}
			JsonObject me = new JsonObject(), foe = new JsonObject();
			if (step == "start")
			{
				me["on_battle"] = 1;
				foe["on_battle"] = 1;
			}
			else
			{
				foreach (JsonObject user in new[] {me, foe})
				{
					user["on_battle"] = 0;
					user["target"] = "0";
				}
			}
			if (step == "finish")
			{
				me["battles"] = World.number(World.at(mine, "users." + _world.uid + ".battles")) + 1;
				foe["battles"] = World.number(World.at(foes, "users." + rival + ".battles")) + 1;
				(won ? foe : me)["live"] = 0;
				(won ? me : foe)["victory"] = World.number(World.at(won ? mine : foes, "users." + (won ? _world.uid : rival) + ".victory")) + 1;
			}
			JsonObject clanDiff = warUsers(id, war, new Dictionary<string, JsonObject> {[_world.uid] = me, [rival] = foe});
			JsonObject side = won ? foes : mine;
			string loser = won ? rival : _world.uid;
			if (step == "finish" && !((JsonObject) side["users"]).Any(x => x.Key != loser && World.number(x.Value["live"]) == 1))
			{
				string winner = won == ((string) war["attacker"] == playerClanId) ? (string) war["attacker"] : (string) war["defender"];
				JsonObject end = (JsonObject) clanDiff["wars"][id];
				end["status"] = "finish";
				end["ended_at"] = dateText(now);
				((JsonObject) end["data"])["result"] = new JsonObject {["winner"] = winner};
				((JsonObject) _world.clans[(string) war["attacker"]]).Remove("war");
				((JsonObject) _world.clans[(string) war["defender"]]).Remove("war");
			}
			return clanDiff;
		}

		[Message("clan_war_cancel_battle")]
		private Reply clanWarCancelBattle(JsonObject data)
		{
			string id = str(args(data), "battle_id");
			JsonObject state = battle(id);
			JsonObject clanDiff = state == null || (string) state["status"] != "preview" ? null : clanWarBattle(state, "cancel", false);
			if (clanDiff == null)
			{
				return Reply.error("battle_not_found", id);
			}
			return change("clan_war_cancel_battle", new JsonObject {["-battle"] = diff(id, null), ["clan"] = clanDiff});
		}
	}
}
