/*
 * Drives the game's clan presenters, windows and models against a server run inside the test, and
 * after each action polls with runUntil (a limit of 10 throughout) until the server's answer
 * reaches the player's state or a view. ClanVisitAndEditTests visits clan 102's lobby, searches
 * players, renames the player's clan and edits its settings. ClanLeaveTests hands the clan over,
 * leaves it, then founds and destroys a new one. xUnit gives each class its own ClanStart
 * instance, and that instance is shared by all of the class's facts, so a rename or an edit made
 * by one fact stays in the world the others see. Private view fields are read by their serialized
 * names through Fields.field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.Server.Clan;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Clan
{
	/// <summary>Another clan's lobby, player search, the leader's edits of his clan</summary>
	public class ClanVisitAndEditTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanVisitAndEditTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void another_clans_lobby_shows_its_members_and_no_management_buttons()
		{
			// showClanLobby with "102" opens the lobby of clan 102 instead of the player's own
			// clan; the window is taken once the GUI manager reports it as current.
			global::Core.IoCHelper.instantiate<ClanPresenter>().showClanLobby("102");
			ClanWindow window = _start.window<ClanWindow>();
			ClanInfoView info = field<ClanInfoView>(window, "_clanInfo");
			// The name label is compared in its shortened form, "[Krake...]", so this check
			// depends on how the view cuts long names.
			Assert.True(_start.server.runUntil(() => field<Text>(info, "_clanName").text == "[Krake...]", 10));
			Assert.True(_start.server.runUntil(() => window.memberView.isMyClan == false, 10));
			// The members are read from the clans library's entry for 102 after the lobby has
			// loaded, and then resolved to users through getLoadClanMembers.
			GOClanInfo kraken = _start.server.ioc.getClass<IClansLibrary>().clans.clan_users_info["102"];
			Assert.Equal(new[] { "Anne Bonny" }, _start.model.getLoadClanMembers(kraken.members).Select(x => x.user.data.name));
			// The settings button is checked through its parent's activeSelf, so hiding the parent
			// object counts as hiding the button; tab 4 must stay visible for a visitor.
			Assert.True(_start.server.runUntil(() => !field<Button>(window, "_clanSettingsBtn").transform.parent.gameObject.activeSelf, 10));
			Assert.True(field<TabPanel>(window, "_tabPanel").tabButton(4).gameObject.activeSelf);
			window.close();
		}

		[Fact]
		public void another_clans_lobby_keeps_its_members_when_my_clans_members_change()
		{
			global::Core.IoCHelper.instantiate<ClanPresenter>().showClanLobby("102");
			ClanWindow window = _start.window<ClanWindow>();
			Text membersCount = field<Text>(field<ClanInfoView>(window, "_clanInfo"), "_membersCount");
			Assert.True(_start.server.runUntil(() => window.memberView.lastElementUserId == "1004", 10));
			_start.model.changeRank("1003", true);
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.members["1003"].rank == ClanMemberRank.clan_officer, 10));
			// my clan's members are not loaded into the other clan's lobby
			Assert.False(_start.server.runUntil(() => membersCount.text.EndsWith(_start.player.state.clan.members.Count.ToString()), 2));
			// lastElementUserId is still the "1004" that the lobby showed before my clan's rank
			// change.
			Assert.Equal("1004", window.memberView.lastElementUserId);
			window.close();
		}

		[Fact]
		public void player_search_finds_players_by_name_and_only_those_without_a_clan_when_asked()
		{
			IPlayersSearchModel search = _start.server.ioc.getClass<IPlayersSearchModel>();
			List<GOUserInfoWrapper> found = null;
			search.onSearchComplete += x => found = x;
			// Going by the two searches and their expected results, the first argument is a
			// minimum rating and the last one limits the results to players without a clan.
			search.search(0, 0, 1, "gunn", 0);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			Assert.Equal(new[] { "Ben Gunn" }, found.Select(x => x.data.name));

			// found is cleared so that the wait below sees the second answer and not the first one
			// again.
			found = null;
			search.search(300, 0, 1, string.Empty, 1);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			// of the players without a clan (1005, 1006, 2001..2003) those of a rating of 300 at least; 1004 is in a clan
			Assert.Equal(new[] { "1006", "2001", "2002" }, found.Select(x => x.id).OrderBy(x => x));
		}

		[Fact]
		public void the_leader_renames_his_clan_and_a_taken_name_is_refused()
		{
			// the edit window's rename button opens the ChangeNameWindow on the clan's name
			global::Core.IoCHelper.instantiate<CreateClanPresenter>();
			// Creating the presenter is enough to open the window; for a player who already has a
			// clan it shows that clan's current name.
			ClanCreateWindow edit = _start.window<ClanCreateWindow>();
			Text clanName = field<Text>(edit, "_clanName");
			Assert.Equal("Black Sails", clanName.text);
			field<Button>(edit, "_changeNameButton").onClick.Invoke();
			ChangeNameWindow rename = field<ChangeNameWindow>(edit, "_changeNameWindow");
			InputField input = field<InputField>(rename, "_clanNameInput");
			Button apply = field<Button>(rename, "_changeNameBtn");
			Assert.Equal("Black Sails", input.text);

			// its button is live only for a new name that is not blank
			Assert.True(_start.server.runUntil(() => !apply.enabled, 10));
			input.text = "   ";
			Assert.True(_start.server.runUntil(() => !apply.enabled, 10));

			string failed = null;
			// The failure handler is hooked before the paid button is pressed, so the server's
			// refusal code is captured.
			_start.model.onClanChangeFailed += x => failed = x;
			input.text = "Kraken Tide";
			Assert.True(_start.server.runUntil(() => apply.enabled, 10));
			// The rename is sent through the PayElement's own button; "Kraken Tide" is the name of
			// clan 102, so the server refuses it.
			field<PayElement>(rename, "_changeName").button.onClick.Invoke();
			Assert.True(_start.server.runUntil(() => failed != null, 10));
			Assert.Equal("clan_name_exists", failed);
			Assert.Equal("Black Sails", clanName.text); // the refused name is taken back

			// Premium is read just before the successful attempt, so only that rename is charged
			// against it: from 500, 450 is expected.
			int premium = _start.player.state.wealth.premium;
			field<Button>(edit, "_changeNameButton").onClick.Invoke();
			input.text = "Black Flag";
			Assert.True(_start.server.runUntil(() => apply.enabled, 10));
			field<PayElement>(rename, "_changeName").button.onClick.Invoke();
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.info.name == "Black Flag", 10));
			Assert.Equal("Black Flag", clanName.text);
			Assert.Equal(premium - 50, _start.player.state.wealth.premium); // for the price of the clan's settings
			// Up to three windows are closed, which covers the rename and edit windows, so that
			// later facts on this shared world start with no window open.
			for (int i = 0; i < 3 && _start.gui.currentWindow != null; i++)
				_start.gui.currentWindow.close(true, false);
		}

		[Fact]
		public void the_leaders_edit_sets_the_clans_type_region_and_minimum_rating()
		{
			// The request uses Data.Server.Clan.ClanType, while the state is checked with
			// Data.GameObjects.Clan.ClanType; the string "200" comes back as the int min_rating
			// 200.
			_start.model.clanEdit(new ClanCreateParams(null, Data.Server.Clan.ClanType.tprivate, "back_2;col_2;emb_2;col_2", "de", "200", "0"));
			Assert.True(_start.server.runUntil(() => _start.player.state.clan.info.type == Data.GameObjects.Clan.ClanType.tprivate, 10));
			Assert.Equal("de", _start.player.state.clan.info.region);
			Assert.Equal(200, _start.player.state.clan.info.min_rating);
			Assert.Equal("back_2;col_2;emb_2;col_2", _start.player.state.clan.info.avatar);
		}
	}

	/// <summary>The leader hands his clan over and leaves it; a leader destroys his clan</summary>
	public class ClanLeaveTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public ClanLeaveTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void the_leader_hands_the_clan_over_then_leaves_it_and_a_new_leader_destroys_his_own()
		{
			// members is the state's live dictionary, so the later rank checks see the server's
			// updates without being read again.
			Dictionary<string, GOClanMemberInfo> members = _start.player.state.clan.members;
			// Handing the clan to 1002 makes the player first assistant, and that rank may not
			// promote anyone to leader.
			_start.model.changeClanLead("1002");
			Assert.True(_start.server.runUntil(() => members["1002"].rank == ClanMemberRank.clan_leader, 10));
			Assert.Equal(ClanMemberRank.clan_first_assistant, members[_start.player.id].rank);
			Assert.False(ClanGOHelper.PlayerRights.canPromoteToLeader);

			// Passing the player's own id to leaveClan makes him leave, where another member's id
			// would kick that member.
			_start.model.leaveClan(_start.player.id);
			Assert.True(_start.server.runUntil(() => !ClanGOHelper.isPlayerInClan, 10));

			// Now out of any clan, the player founds a new one so that he is its leader and has
			// the right to destroy it.
			_start.model.clanCreate(new ClanCreateParams("Dead Men", Data.Server.Clan.ClanType.tpublic, "back_1;col_1;emb_1;col_2", "en", "0", "0"));
			Assert.True(_start.server.runUntil(() => ClanGOHelper.isPlayerInClan, 10));
			bool destroyed = false;
			_start.model.onClanDestroed += () => destroyed = true;
			_start.model.clanDestroy();
			Assert.True(_start.server.runUntil(() => destroyed && !ClanGOHelper.isPlayerInClan, 10));

			List<GOClanMeta> found = null;
			_start.model.onClanLadderReceived += x => found = x;
			// The lowercase search for the destroyed clan's name must return an empty list, not
			// null, proving the clan is gone from search.
			_start.model.clansSearch(0, 0, string.Empty, 1, "dead men", 0);
			Assert.True(_start.server.runUntil(() => found != null, 10));
			Assert.Empty(found);
		}
	}
}
