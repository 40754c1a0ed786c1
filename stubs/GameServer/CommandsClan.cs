// Stands in for the game's server: clans (SM* of Data.Server.Clan). The clans of the world and the other players are in
// world/clan.json ("clans", "users"); the player's own clan is his state "clan", kept in step with its clan's entry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Commands
	{
		// member -> officer -> first assistant -> leader (ClanMemberRank)
		private static readonly string[] ClanRanks = {"clan_member", "clan_officer", "clan_first_assistant", "clan_leader"};

		private static JsonObject args(JsonObject data)
		{
			return data["args"] as JsonObject ?? new JsonObject();
		}

		private string playerClanId { get { return World.at(_world.player, "clan.id") as JsonValue == null ? "" : (string) World.at(_world.player, "clan.id"); } }

		private JsonObject playerClan { get { return _world.clans[playerClanId] as JsonObject; } }

		private string rankOf(string uid)
		{
			JsonNode rank = playerClan == null ? null : World.at(playerClan, "members." + uid + ".rank");
			return rank == null ? null : (string) rank;
		}

		private static JsonObject clanResult(string status, string error)
		{
			JsonObject result = new JsonObject {["status"] = status};
			if (error != null)
			{
				result["error"] = error;
				result["message"] = error;
			}
			return diff("service_clan", diff("result", result));
		}

		// An entry of the clan's log (ClanLog) for a member's change
		private static JsonObject logEntry(string type, string uid, string rank)
		{
			JsonObject entry = new JsonObject {["type"] = type, ["created_at"] = now.ToString(), ["data"] = new JsonObject {["user_id"] = long.Parse(uid), ["rank"] = rank}};
			return diff("state", diff("+log", new JsonArray(entry)));
		}

		// The clans asked for, as GOClans reads them (the player's own among them brings his division: clan_division_info)
		[Message("get_clan_data")]
		private Reply getClanData(JsonObject data)
		{
			JsonObject found = new JsonObject();
			foreach (JsonNode id in args(data)["clan_ids"] as JsonArray ?? new JsonArray())
			{
				if (_world.clans[(string) id] is JsonObject clan)
				{
					found[(string) id] = World.copy(clan);
				}
			}
			JsonObject clans = new JsonObject {["name"] = "get_clan_data", ["clan_users_info"] = found};
			if (!found.ContainsKey(playerClanId))
			{
				return events(clans);
			}
			// with his own clan the player learns its league and division
			JsonObject division = leagueDivision();
			division["name"] = "clan_division_info";
			return events(clans, division);
		}

		// Clans whose name holds the text, of the region if one is given, with at least the members asked for
		[Message("clan_search")]
		private Reply clanSearch(JsonObject data)
		{
			JsonObject query = args(data);
			string name = str(query, "clan_name") ?? "";
			string region = str(query, "region") ?? "";
			int size = query["size"] == null ? 0 : (int) query["size"];
			JsonArray result = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> clan in _world.clans)
			{
				if (((string) clan.Value["name"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
					&& (region == "" || (string) clan.Value["region"] == region)
					&& ((JsonObject) clan.Value["members"]).Count >= size)
				{
					result.Add(clan.Key);
				}
			}
			return events(new JsonObject {["name"] = "clan_search", ["clan_search"] = diff("result", result)});
		}

		// Players without the given clan's members: not in a clan and not yet invited
		[Message("clan_get_candidates")]
		private Reply clanGetCandidates(JsonObject data)
		{
			JsonArray invited = World.at(_world.player, "clan.invites_log") as JsonArray ?? new JsonArray();
			JsonArray candidates = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> user in _world.users)
			{
				if (World.at((JsonObject) user.Value, "clan.id") == null && !invited.Any(x => (string) x["user_id"] == user.Key))
				{
					candidates.Add(user.Key);
				}
			}
			return change("clan_get_candidates", new JsonObject {["clan"] = diff("=candidates", candidates), ["clan_canditates"] = World.copy(candidates)});
		}

		// Players whose name holds the text, with at least the rating and power asked for, not in a clan if asked so
		[Message("users_info_search")]
		private Reply usersInfoSearch(JsonObject data)
		{
			JsonObject query = args(data);
			string name = str(query, "name") ?? "";
			JsonArray result = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> user in usersInfo())
			{
				if (user.Key != _world.uid && ((string) user.Value["name"] ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
					&& number(user.Value["rating"]) >= number(query["rating"]) && number(user.Value["power"]) >= number(query["power"])
					&& (query["is_not_clan_member"] == null || !(World.at((JsonObject) user.Value, "clan.id") is JsonValue)))
				{
					result.Add(user.Key);
				}
			}
			return events(new JsonObject {["name"] = "users_info_search", ["users_info_search"] = diff("result", result)});
		}

		[Message("clan_get_profile")]
		private Reply clanGetProfile(JsonObject data)
		{
			string id = str(args(data), "clan_id");
			if (!(_world.clans[id ?? ""] is JsonObject clan))
			{
				return Reply.error("clan_not_found", id);
			}
			return events(new JsonObject {["name"] = "clan_get_profile", ["clan_profile"] = diff(id, World.copy(clan))});
		}

		[Message("clan_create_prepare")]
		private Reply clanCreatePrepare(JsonObject data)
		{
			JsonObject price = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in reward("clan_create", "price")["wealth"] as JsonObject)
			{
				price[item.Key.TrimStart('-')] = World.copy(item.Value);
			}
			return events(makeEvent("clan_create_prepare", diff("service_clan", diff("clan_create_price", price))));
		}

		// A new clan with the player as its leader, for the price of "rewards.clan_create.price"
		[Message("clan_create")]
		private Reply clanCreate(JsonObject data)
		{
			JsonObject settings = args(data);
			string name = (str(settings, "name") ?? "").Trim();
			if (name == "" || _world.clans.Any(x => (string) x.Value["name"] == name))
			{
				return events(makeEvent("clan_create", clanResult("error", name == "" ? "clan_name_empty" : "clan_name_exists")));
			}
			if (playerClanId != "")
			{
				return events(makeEvent("clan_create", clanResult("error", "already_in_clan")));
			}

			// clan ids are numbers (the league's Division.order and LeagueClan.id are ints)
			int number = 101 + _world.clans.Count;
			while (_world.clans.ContainsKey(number.ToString()))
			{
				number++;
			}
			string id = number.ToString();
			JsonObject clan = new JsonObject {["id"] = id, ["score"] = 0, ["size"] = 1, ["stash"] = 0, ["league"] = "bronze", ["power"] = 0};
			foreach (string key in new[] {"name", "type", "avatar", "region", "min_rating", "min_power"})
			{
				clan[key] = World.copy(settings[key]);
			}
			clan["name"] = name;
			clan["created_at"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			clan["members"] = diff(_world.uid, diff("rank", "clan_leader"));
			_world.clans[id] = clan;
			JsonObject playerDiff = reward("clan_create", "price");
			foreach (KeyValuePair<string, JsonNode> item in clanResult("ok", null))
			{
				playerDiff[item.Key] = World.copy(item.Value);
			}
			playerDiff["clan"] = joinedClan(clan);
			return change("clan_create", playerDiff);
		}

		[Message("clan_edit_settings")]
		private Reply clanEdit(JsonObject data)
		{
			if (rankOf(_world.uid) != "clan_leader")
			{
				return Reply.error("clan_no_rights", "only the leader edits the clan");
			}
			JsonObject info = new JsonObject();
			foreach (string key in new[] {"type", "avatar", "region", "min_rating", "min_power"})
			{
				info[key] = World.copy(args(data)[key]);
			}
			World.apply(playerClan, info);
			return change("clan_edit_settings", diff("clan", diff("info", info)));
		}

		[Message("clan_change_clan_name")]
		private Reply clanChangeName(JsonObject data)
		{
			string name = (str(args(data), "new_name") ?? "").Trim();
			if (rankOf(_world.uid) != "clan_leader")
			{
				return Reply.error("clan_no_rights", "only the leader renames the clan");
			}
			if (name == "" || _world.clans.Any(x => (string) x.Value["name"] == name))
			{
				return events(makeEvent("clan_change_clan_name", clanResult("error", name == "" ? "clan_name_empty" : "clan_name_exists")));
			}
			JsonObject wealth = charge(World.at(dataFile("clans.json"), "settings.name_change_price"));
			if (wealth == null)
			{
				return Reply.error("not_enough_resources", "the clan's rename");
			}
			playerClan["name"] = name;
			JsonObject playerDiff = clanResult("ok", null);
			playerDiff["wealth"] = wealth;
			playerDiff["clan"] = diff("info", diff("name", name));
			return change("clan_change_clan_name", playerDiff);
		}

		// The player's state "clan" of a clan he is in
		private JsonObject joinedClan(JsonObject clan)
		{
			JsonObject info = (JsonObject) World.copy(clan);
			info.Remove("members");
			info.Remove("id");
			return new JsonObject
			{
				["id"] = World.copy(clan["id"]), ["=info"] = info, ["=members"] = World.copy(clan["members"]),
				["=requests"] = new JsonObject(), ["=candidates"] = new JsonArray(), ["=invites_log"] = new JsonArray(),
			};
		}

		private void setUserClan(string uid, JsonObject clan)
		{
			if (_world.users[uid] is JsonObject user)
			{
				user["clan"] = clan == null ? new JsonObject() : new JsonObject {["id"] = World.copy(clan["id"]), ["name"] = World.copy(clan["name"])};
			}
		}

		// A public clan takes the player at once, a private one gets his request
		[Message("clan_join")]
		private Reply clanJoin(JsonObject data)
		{
			string id = str(args(data), "clan_id");
			if (!(_world.clans[id ?? ""] is JsonObject clan))
			{
				return Reply.error("clan_not_found", id);
			}
			if (playerClanId != "")
			{
				return Reply.error("already_in_clan", playerClanId);
			}
			if ((string) clan["type"] == "tprivate")
			{
				return change("clan_join", diff("clan", diff("join_request_history", diff(id, new JsonObject {["status"] = "open", ["created_at"] = now}))));
			}
			return joinClan(clan, "clan_join", null);
		}

		private Reply joinClan(JsonObject clan, string name, JsonObject extra)
		{
			((JsonObject) clan["members"])[_world.uid] = diff("rank", "clan_member");
			clan["size"] = ((JsonObject) clan["members"]).Count;
			setUserClan(_world.uid, clan);
			JsonObject clanDiff = joinedClan(clan);
			if (extra != null)
			{
				foreach (KeyValuePair<string, JsonNode> item in extra)
				{
					clanDiff[item.Key] = World.copy(item.Value);
				}
			}
			return change(name, diff("clan", clanDiff));
		}

		[Message("clan_invite_apply")]
		private Reply clanInviteApply(JsonObject data)
		{
			string id = str(args(data), "clan_id");
			if (!(World.at(_world.player, "clan.invites." + id) is JsonObject) || !(_world.clans[id ?? ""] is JsonObject clan))
			{
				return Reply.error("clan_invite_not_found", id);
			}
			if (playerClanId != "")
			{
				return Reply.error("already_in_clan", playerClanId);
			}
			return joinClan(clan, "clan_invite_apply", new JsonObject {["-invites"] = diff(id, null)});
		}

		[Message("clan_invite_reject")]
		private Reply clanInviteReject(JsonObject data)
		{
			string id = str(args(data), "clan_id");
			if (!(World.at(_world.player, "clan.invites." + id) is JsonObject))
			{
				return Reply.error("clan_invite_not_found", id);
			}
			return change("clan_invite_reject", diff("clan", diff("-invites", diff(id, null))));
		}

		// The player leaves his clan; a leader leaves it to the highest of the others, or the clan ends with him
		[Message("clan_leave")]
		private Reply clanLeave(JsonObject data)
		{
			JsonObject clan = playerClan;
			if (clan == null)
			{
				return Reply.error("not_in_clan", "the player is in no clan");
			}
			JsonObject members = (JsonObject) clan["members"];
			bool leader = rankOf(_world.uid) == "clan_leader";
			members.Remove(_world.uid);
			if (members.Count == 0)
			{
				_world.clans.Remove(playerClanId);
			}
			else if (leader)
			{
				string heir = members.OrderByDescending(x => Array.IndexOf(ClanRanks, (string) x.Value["rank"])).First().Key;
				members[heir] = diff("rank", "clan_leader");
			}
			clan["size"] = members.Count;
			return leftClan("clan_leave");
		}

		[Message("clan_destroy")]
		private Reply clanDestroy(JsonObject data)
		{
			if (rankOf(_world.uid) != "clan_leader")
			{
				return Reply.error("clan_no_rights", "only the leader destroys the clan");
			}
			foreach (KeyValuePair<string, JsonNode> member in (JsonObject) playerClan["members"])
			{
				setUserClan(member.Key, null);
			}
			_world.clans.Remove(playerClanId);
			return leftClan("clan_destroy");
		}

		private Reply leftClan(string name)
		{
			setUserClan(_world.uid, null);
			return change(name, diff("clan", new JsonObject {["id"] = "", ["=info"] = new JsonObject(), ["=members"] = new JsonObject(), ["=requests"] = new JsonObject()}));
		}

		// Who may act on whom: the leader on all, the first assistant on officers and members (ClanGOHelper.PlayerRights)
		private Reply memberAction(JsonObject data, string name, string logType, Func<string, string, JsonObject> action)
		{
			string target = str(args(data), "target_id");
			string mine = rankOf(_world.uid);
			string theirs = rankOf(target ?? "");
			if (theirs == null)
			{
				return Reply.error("clan_member_not_found", target);
			}
			JsonObject membersDiff = action(mine, theirs);
			if (membersDiff == null)
			{
				return Reply.error("clan_no_rights", string.Format("{0} may not {1} {2}", mine, name, theirs));
			}
			World.apply((JsonObject) playerClan["members"], membersDiff);
			playerClan["size"] = ((JsonObject) playerClan["members"]).Count;
			JsonObject clanDiff = logEntry(logType, target, rankOf(target) ?? theirs);
			clanDiff["members"] = membersDiff;
			clanDiff["info"] = diff("size", World.copy(playerClan["size"]));
			return change(name, diff("clan", clanDiff));
		}

		[Message("clan_kick")]
		private Reply clanKick(JsonObject data)
		{
			string target = str(args(data), "target_id");
			Reply reply = memberAction(data, "clan_kick", "kick", (mine, theirs) =>
				(mine == "clan_leader" || mine == "clan_first_assistant") && theirs != "clan_leader" && target != _world.uid ? diff("-" + target, null) : null);
			if (reply.errorType == null)
			{
				setUserClan(target, null);
			}
			return reply;
		}

		[Message("clan_promote")]
		private Reply clanPromote(JsonObject data)
		{
			string target = str(args(data), "target_id");
			return memberAction(data, "clan_promote", "promote", (mine, theirs) =>
				(theirs == "clan_member" && (mine == "clan_leader" || mine == "clan_first_assistant") || theirs == "clan_officer" && mine == "clan_leader")
					? diff(target, diff("rank", ClanRanks[Array.IndexOf(ClanRanks, theirs) + 1])) : null);
		}

		[Message("clan_reduce")]
		private Reply clanReduce(JsonObject data)
		{
			string target = str(args(data), "target_id");
			return memberAction(data, "clan_reduce", "reduce", (mine, theirs) =>
				(theirs == "clan_officer" && (mine == "clan_leader" || mine == "clan_first_assistant") || theirs == "clan_first_assistant" && mine == "clan_leader")
					? diff(target, diff("rank", ClanRanks[Array.IndexOf(ClanRanks, theirs) - 1])) : null);
		}

		[Message("clan_change_leader")]
		private Reply clanChangeLeader(JsonObject data)
		{
			string target = str(args(data), "target_id");
			return memberAction(data, "clan_change_leader", "promote", (mine, theirs) =>
				mine == "clan_leader" && target != _world.uid
					? new JsonObject {[target] = diff("rank", "clan_leader"), [_world.uid] = diff("rank", "clan_first_assistant")} : null);
		}

		[Message("clan_invite")]
		private Reply clanInvite(JsonObject data)
		{
			string target = str(args(data), "target_id");
			if (rankOf(_world.uid) == null || rankOf(_world.uid) == "clan_member")
			{
				return Reply.error("clan_no_rights", "members do not invite");
			}
			if (!(_world.users[target ?? ""] is JsonObject user) || World.at(user, "clan.id") != null)
			{
				return Reply.error("clan_invite_not_allowed", target);
			}
			JsonObject clanDiff = new JsonObject
			{
				["+invites_log"] = new JsonArray(new JsonObject {["user_id"] = target, ["status"] = "candidate", ["init_at"] = now.ToString()}),
				["-candidates"] = new JsonArray(target),
			};
			return change("clan_invite", diff("clan", clanDiff));
		}

		// A request's change as the clan's requests diff: the request goes whole, with its id (RequestHeroModel reads a changed
		// request's id, type and hero from the change itself)
		private static JsonObject requestChange(string id, JsonObject request, JsonObject requestDiff)
		{
			JsonObject whole = (JsonObject) World.copy(request);
			World.apply(whole, requestDiff);
			whole["id"] = id;
			return diff(id, whole);
		}

		// A join request accepted makes its player a member; rejected, it stays rejected
		private Reply answerRequest(JsonObject data, string name, bool accept)
		{
			string id = str(args(data), "request_id");
			if (!(World.at(_world.player, "clan.requests." + id) is JsonObject request) || (string) request["status"] != "open")
			{
				return Reply.error("clan_request_not_found", id);
			}
			if (rankOf(_world.uid) == null || rankOf(_world.uid) == "clan_member")
			{
				return Reply.error("clan_no_rights", "members do not answer requests");
			}
			string user = request["user_id"].ToJsonString();
			JsonObject clanDiff = accept ? logEntry("join", user, "clan_member") : new JsonObject();
			clanDiff["requests"] = requestChange(id, request, diff("status", accept ? "apply" : "reject"));
			if (accept)
			{
				((JsonObject) playerClan["members"])[user] = diff("rank", "clan_member");
				playerClan["size"] = ((JsonObject) playerClan["members"]).Count;
				setUserClan(user, playerClan);
				clanDiff["members"] = diff(user, diff("rank", "clan_member"));
				clanDiff["info"] = diff("size", World.copy(playerClan["size"]));
			}
			return change(name, diff("clan", clanDiff));
		}

		[Message("clan_apply_request")]
		private Reply clanApplyRequest(JsonObject data)
		{
			return answerRequest(data, "clan_apply_request", true);
		}

		[Message("clan_reject_request")]
		private Reply clanRejectRequest(JsonObject data)
		{
			return answerRequest(data, "clan_reject_request", false);
		}

		// The player's share of the stash waiting in "clan.stash.salary" goes to his wealth
		[Message("clan_stash_claim_salary")]
		private Reply clanStashClaim(JsonObject data)
		{
			if (!(World.at(_world.player, "clan.stash.salary") is JsonObject salary) || salary.Count == 0)
			{
				return Reply.error("clan_stash_nothing_to_claim", "no salary waits in the stash");
			}
			JsonObject wealth = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> item in salary)
			{
				wealth["+" + item.Key] = World.copy(item.Value);
			}
			return change("clan_stash_claim_salary", new JsonObject {["wealth"] = wealth, ["clan"] = diff("stash", diff("=salary", new JsonObject()))});
		}

		// The leader sets the share of the stash of each rank
		[Message("clan_stash_edit_settings")]
		private Reply clanStashEdit(JsonObject data)
		{
			if (rankOf(_world.uid) != "clan_leader")
			{
				return Reply.error("clan_no_rights", "only the leader splits the stash");
			}
			JsonObject salary = new JsonObject();
			foreach (string rank in ClanRanks)
			{
				salary[rank] = World.copy(args(data)[rank]);
			}
			return change("clan_stash_edit_settings", diff("clan", diff("stash", diff("settings", diff("=salary", salary)))));
		}

		// An event of the clan (quest, boss) starts: it joins "clan.events" with no points yet, to end after its template's
		// duration (files/clan_events/<ident>.json)
		[Message("clan_event_activate")]
		private Reply clanEventActivate(JsonObject data)
		{
			string ident = str(args(data), "event_ident");
			JsonObject active = World.at(_world.player, "clan.events") as JsonObject ?? new JsonObject();
			JsonNode duration = string.IsNullOrEmpty(ident) ? null : World.at(dataFile("clan_events/" + ident + ".json"), "duration");
			if (playerClanId == "" || duration == null || active.Any(x => (string) x.Value["ident"] == ident))
			{
				return Reply.error("clan_event_not_available", ident);
			}
			string id = "ev" + now;
			JsonObject clanEvent = new JsonObject
			{
				["id"] = id, ["ident"] = ident, ["value"] = 0, ["status"] = "open", ["started_at"] = dateText(now),
				["ended_at"] = dateText(now + (long) World.number(duration)), ["data"] = new JsonObject(),
			};
			return change("clan_event_activate", diff("clan", diff("events", diff(id, clanEvent))));
		}

		// A finished event (in "clan.events_finished", named by its ident or, from the quest window, by its type) gives the
		// player his share of its rewards (rewards.shared) and leaves
		[Message("clan_event_claim_rewards")]
		private Reply clanEventClaimRewards(JsonObject data)
		{
			string ident = str(args(data), "event_ident");
			KeyValuePair<string, JsonNode> finished = (World.at(_world.player, "clan.events_finished") as JsonObject ?? new JsonObject())
				.FirstOrDefault(x => (string) x.Value["ident"] == ident || (string) dataFile("clan_events/" + (string) x.Value["ident"] + ".json")?["type"] == ident);
			if (finished.Key == null)
			{
				return Reply.error("clan_event_not_finished", ident);
			}
			JsonObject playerDiff = diff("clan", diff("events_finished", diff("-" + finished.Key, null)));
			grant(playerDiff, World.copy(World.at((JsonObject) finished.Value, "rewards.shared")) as JsonObject ?? new JsonObject());
			return change("clan_event_claim_rewards", playerDiff);
		}
	}
}
