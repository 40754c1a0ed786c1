/*
 * Defines ClanStart, the world each clan test class starts from, and the tests of the lobby, the
 * log, joining, events, event rewards and the stash. ClanStart starts the game against the test
 * server, built from optional JSON world parts, and brings it to the first region;
 * FinishedQuestStart passes its own part through the protected constructor. Its accessors look up
 * the player state, clan model and GUI manager in the server's container on every use, and
 * window<T> lets the server run until the current window is of the requested type. ClanJoinTests
 * makes the player leave his clan in its constructor, which xUnit runs before every fact, so each
 * joining fact starts without a clan even if an earlier fact joined one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data.GameObjects.Clan;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Clan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Clan
{
	/// <summary>The game started against the server stand-in, to the first region (one world per test class)</summary>
	public class ClanStart : IDisposable
	{
		/// <summary>
		/// Set once per fixture and disposed with it; every class fact reaches the game only
		/// through this server.
		/// </summary>
		public readonly ServerStart server;

		/// <summary>
		/// The public constructor passes no world parts, giving the default world that most classes
		/// use.
		/// </summary>
		public ClanStart() : this(new string[0])
		{
		}

		protected ClanStart(params string[] worldParts)
		{
			server = ServerStart.withWorldParts(worldParts);
			// The fixture fails at once if the game cannot reach the first region, since no clan
			// state exists before that.
			Assert.True(server.toFirstRegion());
		}

		public IPlayerState player { get { return server.ioc.getClass<IPlayerState>(); } }

		public IClanModel model { get { return server.ioc.getClass<IClanModel>(); } }

		public IGUIManager gui { get { return server.ioc.getClass<IGUIManager>(); } }

		public T window<T>() where T : class
		{
			T found = null;
			// Assigning inside the lambda keeps the matching window, so it is returned without a
			// second lookup; if none appears within the limit, the assertion fails the test.
			Assert.True(server.runUntil(() => (found = gui.currentWindow as T) != null, 10));
			return found;
		}

		/// <summary>The clan's quest window, opened once the clan window has told the clan's league (the quest's stages are by league)</summary>
		public GameGUI.Windows.ClanQuestWindow questWindow()
		{
			// The clan window is opened first and the league awaited, because the quest's stages
			// depend on the league.
			global::Core.IoCHelper.instantiate<ClanPresenter>().showClan();
			Assert.True(server.runUntil(() => server.ioc.getClass<ILeagueModel>().myLeague == "bronze", 10));
			// The quest presenter's init is called explicitly to open the quest window.
			global::Core.IoCHelper.instantiate<GameGUI.Windows.ClanQuestPresenter>().init();
			return window<GameGUI.Windows.ClanQuestWindow>();
		}

		/// <summary>A serialized (private) field of a window or view, as its prefab holds it</summary>

		public void Dispose()
		{
			server.Dispose();
		}
	}

	/// <summary>My clan's lobby: members, their ranks, join requests</summary>
	public class ClanLobbyTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanLobbyTests(ClanStart start)
		{
			_start = start;
		}

		/// <summary>
		/// Reads the live member dictionary, so every use sees the latest server update.
		/// </summary>
		private Dictionary<string, GOClanMemberInfo> members { get { return _start.player.state.clan.members; } }

		[Fact]
		public void the_lobby_of_my_clan_shows_its_name_and_members_and_follows_a_promotion_and_a_kick()
		{
			IClansLibrary clans = _start.server.ioc.getClass<IClansLibrary>();
			global::Core.IoCHelper.instantiate<ClanPresenter>().showClan();
			ClanWindow window = _start.window<ClanWindow>();
			ClanInfoView info = field<ClanInfoView>(window, "_clanInfo");
			Text membersCount = field<Text>(info, "_membersCount");
			Assert.True(_start.server.runUntil(() => field<Text>(info, "_clanName").text == "[Black...]", 10));
			Assert.True(_start.server.runUntil(() => membersCount.text.EndsWith(members.Count.ToString()), 10));
			List<GOClanMember> lobby = null;
			// The call is repeated until it returns as many members as the state holds, so the
			// name check below sees the whole lobby.
			Assert.True(_start.server.runUntil(() => (lobby = _start.model.getLoadClanMembers(clans.clans.clan_users_info["101"].members)).Count == members.Count, 10));
			Assert.Superset(new HashSet<string> { "Captain Flint", "Billy Bones", "Ben Gunn" }, new HashSet<string>(lobby.Select(x => x.user.data.name)));
			// The count is taken before the kick so the label can be expected to drop by one: with
			// 4 members, it must end in "3".
			int count = members.Count;

			_start.model.changeRank("1003", true);
			Assert.True(_start.server.runUntil(() => members["1003"].rank == ClanMemberRank.clan_officer, 10));
			// leaveClan with another member's id kicks that member, here 1002.
			_start.model.leaveClan("1002");
			Assert.True(_start.server.runUntil(() => !members.ContainsKey("1002"), 10));
			Assert.True(_start.server.runUntil(() => membersCount.text.EndsWith((count - 1).ToString()), 10));
			Assert.Equal(ClanMemberRank.clan_leader, members["1001"].rank);
		}

		[Fact]
		public void candidates_are_players_without_a_clan_and_an_invited_one_leaves_them_for_the_requests()
		{
			bool loaded = false;
			// The handler is kept in a variable so it can be removed afterwards, leaving no
			// handler behind on the shared model.
			Action candidates = () => loaded = true;
			_start.model.onClanCandidatesUpdate += candidates;
			_start.model.loadClanCandidates();
			Assert.True(_start.server.runUntil(() => loaded, 10));
			_start.model.onClanCandidatesUpdate -= candidates;
			Assert.Contains("1006", _start.player.state.clan.candidates);
			// 1004 already has a clan, so the server does not list him as a candidate.
			Assert.DoesNotContain("1004", _start.player.state.clan.candidates);

			string invited = null;
			_start.model.onInviteCandidate += x => invited = x;
			_start.model.inviteUser("1006");
			Assert.True(_start.server.runUntil(() => invited == "1006", 10));
			// An invited player leaves the candidates and appears among the clan's requests with
			// the status candidate.
			Assert.DoesNotContain("1006", _start.player.state.clan.candidates);
			Assert.Contains(_start.model.getMyClanRequests(), x => x.user.id == "1006" && x.requestInfo.status == RequestStatus.candidate);
		}

		[Fact]
		public void an_accepted_join_request_makes_its_player_a_member()
		{
			// r1 is 1005's join request in the default world; accepting it makes him a member and
			// marks the request apply.
			Assert.Contains(_start.model.getMyClanRequests(), x => x.requestInfo.id == "r1" && x.user.id == "1005");
			_start.model.applyRequest("r1");
			Assert.True(_start.server.runUntil(() => members.ContainsKey("1005"), 10));
			Assert.Equal(RequestStatus.apply, _start.player.state.clan.requests["r1"].status);
		}

		[Fact]
		public void the_leader_may_kick_promote_and_edit_and_a_plain_member_may_not()
		{
			Assert.True(ClanGOHelper.PlayerRights.canRemoveAllButTheLeader);
			Assert.True(ClanGOHelper.PlayerRights.canPromoteToLeader);
			Assert.True(ClanGOHelper.PlayerRights.canChangeClanSettings);

			// The rank is changed only locally, with no server call; PlayerRights follows the rank
			// held in this dictionary.
			members["1001"].rank = ClanMemberRank.clan_member;
			try
			{
				Assert.False(ClanGOHelper.PlayerRights.canRemoveAllButTheLeader);
				Assert.False(ClanGOHelper.PlayerRights.canPromoteToOfficer);
				Assert.False(ClanGOHelper.PlayerRights.canChangeClanSettings);
			}
			finally
			{
				// The leader rank is restored even if an assertion fails, so later facts on this
				// shared world still see a leader.
				members["1001"].rank = ClanMemberRank.clan_leader;
			}
		}
	}

	/// <summary>The clan's log of member changes</summary>
	public class ClanLogTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanLogTests(ClanStart start)
		{
			_start = start;
		}

		private Dictionary<string, GOClanMemberInfo> members { get { return _start.player.state.clan.members; } }

		[Fact]
		public void the_clan_log_names_the_members_of_its_entries_and_follows_a_kick()
		{
			global::Core.IoCHelper.instantiate<ClanLogPresenter>();
			ClanLogWindow window = _start.window<ClanLogWindow>();
			List<GOClanLog> log = null;
			// The window fills clanLogList after the log arrives, so the wait lasts until it has
			// at least one entry.
			Assert.True(_start.server.runUntil(() => (log = field<List<GOClanLog>>(window, "clanLogList")).Count > 0, 10));
			// The newest entries are at the front of the list, so the last one is the oldest, a
			// join.
			GOClanLog joined = log.Last();
			Assert.Equal(ClanLogType.join, joined.type);
			Assert.Equal("Billy Bones", joined.memberInfo.user.data.name);

			// Any member of plain rank is kicked; First is enough because only one kick is needed.
			string kicked = members.Keys.First(x => members[x].rank == ClanMemberRank.clan_member);
			_start.model.leaveClan(kicked);
			// The kick is awaited as the newest entry, at the front of the list.
			Assert.True(_start.server.runUntil(() => field<List<GOClanLog>>(window, "clanLogList").First().type == ClanLogType.kick, 10));
			Assert.Equal(kicked, field<List<GOClanLog>>(window, "clanLogList").First().memberInfo.user.id);
		}
	}

	/// <summary>Out of a clan: create one, find one and join it, answer an invitation</summary>
	public class ClanJoinTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanJoinTests(ClanStart start)
		{
			_start = start;
			// The first fact finds the player in clan 101; later facts may find him in a clan that
			// an earlier fact joined, and he leaves that one too.
			if (ClanGOHelper.isPlayerInClan)
			{
				_start.model.leaveClan(_start.player.id);
				Assert.True(_start.server.runUntil(() => !ClanGOHelper.isPlayerInClan, 10));
			}
		}

		[Fact]
		public void a_created_clan_has_the_player_as_its_leader_for_its_price()
		{
			// Gold is read before creating so that the price can be checked: from 5000, 4000 is
			// expected.
			int gold = _start.player.state.wealth.gold;
			_start.model.clanCreate(new Data.Server.Clan.ClanCreateParams("Jolly Roger", Data.Server.Clan.ClanType.tpublic, "back_1;col_1;emb_1;col_2", "en", "0", "0"));
			Assert.True(_start.server.runUntil(() => ClanGOHelper.isPlayerInClan, 10));
			Assert.Equal("Jolly Roger", _start.player.state.clan.info.name);
			Assert.Equal(ClanMemberRank.clan_leader, _start.player.state.clan.members[_start.player.id].rank);
			Assert.Equal(gold - 1000, _start.player.state.wealth.gold);
		}

		[Fact]
		public void the_create_window_offers_its_create_button_only_once_a_name_is_typed()
		{
			global::Core.IoCHelper.instantiate<CreateClanPresenter>();
			ClanCreateWindow window = _start.window<ClanCreateWindow>();
			PayElement create = field<PayElement>(window, "_createButton");
			Assert.True(_start.server.runUntil(() => create.required != null, 10)); // the price of clan_create_prepare
			// Before a name is typed, the create button is hidden and the locked button is shown
			// in its place.
			Assert.False(create.gameObject.activeSelf);
			Assert.True(field<Button>(window, "_lockCreateButton").gameObject.activeSelf);

			// The swap is checked right after the text is set, with no wait, so the window reacts
			// to the input as it changes.
			field<InputField>(window, "_clanNameInput").text = "Jolly Roger";
			Assert.True(create.gameObject.activeSelf);
			Assert.False(field<Button>(window, "_lockCreateButton").gameObject.activeSelf);
			window.close();
		}

		[Fact]
		public void a_clan_with_an_empty_name_is_refused()
		{
			string failed = null;
			_start.model.onClanChangeFailed += x => failed = x;
			// The server refuses the empty name, onClanChangeFailed receives its code, and the
			// player stays out of any clan.
			_start.model.clanCreate(new Data.Server.Clan.ClanCreateParams("", Data.Server.Clan.ClanType.tpublic, "back_1;col_1;emb_1;col_2", "en", "0", "0"));
			Assert.True(_start.server.runUntil(() => failed != null, 10));
			Assert.False(ClanGOHelper.isPlayerInClan);
		}

		[Fact]
		public void search_finds_clans_by_name_and_tells_who_may_join_and_joining_a_public_clan_makes_the_player_its_member()
		{
			List<GOClanMeta> found = null;
			_start.model.onClanLadderReceived += x => found = x;
			// An empty query lists every clan; joinState tells per clan whether the player may
			// join: 102 can be joined, 104 is refused for its rating.
			_start.model.clansSearch(0, 0, string.Empty, 1, string.Empty, 0);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			Assert.Equal(JoinReason.canjoin, found.Single(x => x.clanInfo.id == "102").joinState);
			Assert.Equal(JoinReason.ratingfailed, found.Single(x => x.clanInfo.id == "104").joinState);

			found = null;
			// The lowercase "kraken" finds "Kraken Tide", so the name search ignores case.
			_start.model.clansSearch(0, 0, string.Empty, 1, "kraken", 0);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			Assert.Equal(new[] { "Kraken Tide" }, found.Select(x => x.clanInfo.name));

			// Joining public clan 102 makes the player a member at once, with the plain member
			// rank.
			_start.model.clanJoin("102");
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.id == "102", 10));
			Assert.Equal(ClanMemberRank.clan_member, _start.player.state.clan.members[_start.player.id].rank);
		}

		[Fact]
		public void joining_a_private_clan_leaves_a_request_and_the_next_search_shows_it()
		{
			// Joining private clan 103 only records a request under the clan's id in
			// join_request_history; the player stays out.
			_start.model.clanJoin("103");
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.join_request_history.ContainsKey("103"), 10));
			Assert.False(ClanGOHelper.isPlayerInClan);

			List<GOClanMeta> found = null;
			_start.model.onClanLadderReceived += x => found = x;
			// The region "de" narrows the search to 103 alone, and its joinState now reports the
			// pending request.
			_start.model.clansSearch(0, 0, "de", 1, string.Empty, 0);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			Assert.Equal(JoinReason.request_exists, found.Single().joinState);
		}

		[Fact]
		public void an_invitation_accepted_in_the_invites_window_joins_its_clan()
		{
			global::Core.IoCHelper.instantiate<ClanInvitesPresenter>();
			ClanInvitesWindow window = _start.window<ClanInvitesWindow>();
			List<ClanInviteElement> invites = field<List<ClanInviteElement>>(window, "_invites");
			// The wait lasts until the one invitation, from 102, has its element in the window.
			Assert.True(_start.server.runUntil(() => invites.Count == 1, 10));

			field<Button>(invites[0], "_acceptButton").onClick.Invoke();
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.id == "102", 10));
			// Accepting the invitation removes it from the player's invites.
			Assert.False(_start.player.state.clan.invites.ContainsKey("102"));
		}
	}

	/// <summary>The clan's events: its quest</summary>
	public class ClanEventTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanEventTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void a_clan_boss_activated_becomes_the_clans_running_boss_event()
		{
			Game.Clan.Event.ClanEventType boss = Game.Clan.Event.ClanEventType.boss;
			// No boss event exists before the activation, so the lookup by type returns null.
			Assert.Null(Game.Clan.Event.ClanEventWrapper.getClanEventByType(boss));
			// The event is activated by its ident; the wrapper then finds it by type, in the
			// activated state.
			_start.server.ioc.getClass<IClanEventsModel>().activateEvent("clan_boss_kraken");
			Assert.True(_start.server.runUntil(() => Game.Clan.Event.ClanEventWrapper.getClanEventByType(boss) != null, 10));
			Game.Clan.Event.ClanEventWrapper raid = Game.Clan.Event.ClanEventWrapper.getClanEventByType(boss);
			Assert.Equal("clan_boss_kraken", raid.ident);
			Assert.Equal(Game.Clan.Event.ClanEventWrapper.ClanEventState.activated, raid.state);
		}

		[Fact]
		public void the_quest_window_shows_the_clans_active_quest_at_the_stage_of_its_points_in_the_clans_league()
		{
			GameGUI.Windows.ClanQuestWindow window = _start.questWindow();
			Assert.True(_start.server.runUntil(() => field<TMPro.TextMeshProUGUI>(window, "_title").text == "clans/events/clan_quest_plunder/title", 10));
			Game.Clan.Event.ClanEventWrapper quest = Game.Clan.Event.ClanEventWrapper.getClanEventByType(Game.Clan.Event.ClanEventType.quest);
			Assert.Equal(Game.Clan.Event.ClanEventWrapper.ClanEventState.activated, quest.state);
			// With 100 points in the bronze league, the quest stands at stage 1.
			Assert.Equal(1, quest.getStageId());
			Assert.Equal(100, quest.getPlayerValue());
		}
	}

	/// <summary>The start with the clan's quest finished at its second stage: the player's share of its rewards waits</summary>
	public class FinishedQuestStart : ClanStart
	{
		/// <summary>
		/// The world part puts quest ev1 among the finished events with a value of 350, made of 250
		/// from 1001 and 100 from 1002, and a shared reward of 75 clan points.
		/// </summary>
		public FinishedQuestStart() : base(@"{""player"": {""clan"": {""-events"": {""ev1"": null}, ""events_finished"": {""ev1"": {""id"": ""ev1"",
			""ident"": ""clan_quest_plunder"", ""value"": 350, ""status"": ""open"", ""started_at"": ""1764547200"", ""data"": {""1001"": {""count"": 250, ""diff"": 250},
			""1002"": {""count"": 100, ""diff"": 100}}, ""rewards"": {""shared"": {""clan_points"": 75}}}}}}}")
		{
		}
	}

	/// <summary>A finished clan event's reward claimed from its window</summary>
	public class ClanEventRewardTests : IClassFixture<FinishedQuestStart>
	{
		/// <summary>
		/// The field is typed as ClanStart because FinishedQuestStart differs from it only by its
		/// world.
		/// </summary>
		private readonly ClanStart _start;

		public ClanEventRewardTests(FinishedQuestStart start)
		{
			_start = start;
		}

		[Fact]
		public void the_finished_quests_window_claims_the_players_share_of_its_rewards_once()
		{
			GameGUI.Windows.ClanQuestWindow window = _start.questWindow();
			Button claim = field<Button>(window, "_claimButton");
			// The claim button shows once the finished quest has loaded in the window.
			Assert.True(_start.server.runUntil(() => claim.gameObject.activeSelf, 10));
			int points = _start.player.state.wealth.clan_points;

			claim.onClick.Invoke();
			// Claiming empties events_finished and adds the shared 75 clan points.
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.events_finished.Count == 0, 10));
			Assert.Equal(points + 75, _start.player.state.wealth.clan_points);

			// claimed: a second claim finds nothing
			_start.server.ioc.getClass<IClanEventsModel>().claimEventReward("quest");
			// A condition that never holds makes runUntil simply let the server run for 2, giving
			// any late reward time to arrive; its result is ignored.
			_start.server.runUntil(() => false, 2);
			Assert.Equal(points + 75, _start.player.state.wealth.clan_points);
		}
	}

	/// <summary>The clan's stash: the player's share by his rank</summary>
	public class ClanStashTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanStashTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void the_waiting_share_of_the_stash_is_claimed_and_the_leaders_new_split_sets_the_next_share()
		{
			IClanStashModel stash = _start.server.ioc.getClass<IClanStashModel>();
			int points = _start.player.state.wealth.clan_points;
			// The share waiting in the default world is 400 clan points.
			Assert.Equal(400, stash.getMyStashReward());

			bool claimed = false;
			stash.claimStash(() => claimed = true);
			Assert.True(_start.server.runUntil(() => claimed, 10));
			Assert.Equal(points + 400, _start.player.state.wealth.clan_points);
			Assert.Null(stash.isRewardAvalible());
			// After claiming, the next share is the leader's rate of 0.2 times a pool of 2000:
			// 400.
			Assert.Equal((int) (0.2f * 2000), stash.getMyStashReward());

			// editStash takes four rates, the first of them the leader's; once the leader's rate
			// reads 0.3, the share becomes 0.3 times 2000: 600.
			stash.editStash(0.3f, 0.15f, 0.1f, 0.05f);
			Assert.True(_start.server.runUntil(() => stash.getClanStashSettings()[ClanMemberRank.clan_leader] == 0.3f, 10));
			Assert.Equal((int) (0.3f * 2000), stash.getMyStashReward());
		}
	}
}
