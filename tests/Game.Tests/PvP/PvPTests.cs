/*
 * Runs the ladders, a tournament entry and the defence team against one started game, which
 * RegionStart brings to the first region once per test class that takes it as a class fixture.
 * Each test opens its window through a presenter, finds it with IGUIManager.getAllWindows, reads
 * private members with field, and polls with runUntil until the awaited state appears. Tests that
 * open a window close it at the end, since later tests share the same start and its open windows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests.Utilities;
using GameGUI;
using Data.GameObjects;
using GameGUI.Windows.Clan;
using GameGUI.Windows.Ladder;
using GameGUI.Windows.Tournament;
using Data.GameObjects.Tournament;
using UnityEngine.UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	/// <summary>The stand-in's start to the first region, shared by the PvP jobs</summary>
	public sealed class RegionStart : System.IDisposable
	{
		/// <summary>
		/// One start per fixture instance; every test of the class reuses it, so its player state
		/// carries over from test to test.
		/// </summary>
		public readonly ServerStart start = new ServerStart();

		/// <summary>
		/// A failed Assert here fails the fixture, so every test of the class fails with it.
		/// </summary>
		public RegionStart()
		{
			Assert.True(start.toFirstRegion());
		}

		public void Dispose()
		{
			// Disposes the shared start once, after the class's last test.
			start.Dispose();
		}
	}

	/// <summary>PvP from the start: the ladders, tournaments, the defence team</summary>
	public class PvPTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;

		public PvPTests(RegionStart region)
		{
			_start = region.start;
			// Resolved once here, because every ladder and tournament test looks its windows up
			// through this manager.
			_gui = _start.ioc.getClass<IGUIManager>();
		}

		// the three places of the ladder's top, as the window's prefab holds them
		private static T[] podium<T>(Component view, T prefab) where T : Component
		{
			// Parenting the holder to the view puts the three places inside the view's hierarchy,
			// where the view's own objects are.
			GameObject holder = new GameObject("podium");
			holder.transform.SetParent(view.transform, false);
			T[] places = Enumerable.Range(0, 3).Select(x => Object.Instantiate(prefab, holder.transform)).ToArray();
			// view.GetType() rather than a fixed type lets one helper fill _specItms on both the
			// player and the clan view; the returned array lets tests wait on places[0].Data.
			view.GetType().GetField("_specItms", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, places);
			return places;
		}

		[Fact]
		public void the_player_ladder_lists_the_worlds_players_by_rating()
		{
			List<string> ladder = null;
			// Only the order of the loaded ids is kept; the self entry and the delta are ignored.
			System.Action<List<GOUserInfoWrapper>, GOUserInfoWrapper, int> loaded = (list, self, delta) => ladder = list.Select(x => x.id).ToList();
			ILadderModel model = _start.ioc.getClass<ILadderModel>();
			model.updateGlobalUsersLadder += loaded;

			LadderWindow window;
			PlayerLadderElement[] top = openPlayerLadder(out window);
			Assert.True(_start.runUntil(() => top[0].Data != null));
			// Unsubscribed once the first place has data, so a later load of the ladder cannot
			// overwrite the list checked below.
			model.updateGlobalUsersLadder -= loaded;
			// Take(4) pins the top four in order; "1001" only has to appear somewhere further
			// down.
			Assert.Equal(new[] { "1008", "1007", "1004", "2001" }, ladder.Take(4));
			Assert.Contains("1001", ladder);
			Assert.Equal("Edward Teach", top[0].Data.data.name);
			Assert.Equal(1, top[0].Data.data.position);
			window.close(true, false);
		}

		[Fact]
		public void the_player_ladders_daily_tab_lists_the_players_by_the_growth_of_their_power_today()
		{
			LadderWindow window;
			PlayerLadderElement[] top = openPlayerLadder(out window);
			Assert.True(_start.runUntil(() => top[0].Data != null));

			// the day's rows, with no podium: the growth of each player's power
			List<PlayerLadderElement> rows = dailyRows<PlayerLadderView, PlayerLadderElement>(window, "_playerLadder", "_playerList");
			// Count > 0 is checked first so rows[0] is never read from an empty list.
			Assert.True(_start.runUntil(() => rows.Count > 0 && rows[0].Data.id == "1007"));
			Assert.Equal(new[] { "1007", "1008", "1002", "2001", "1001" }, rows.Take(5).Select(x => x.Data.id));
			// The power texts follow the row order, so the growth is listed from largest to
			// smallest, and zero-growth rows would come after them.
			Assert.Equal(new[] { "+300", "+100", "+50", "+2", "+1" }, rows.Take(5).Select(x => field<TMPro.TextMeshProUGUI>(x, "power").text));
			window.close(true, false);
		}

		// the ladder window's daily tab chosen: the rows its view lists
		internal static List<T> dailyRows<TView, T>(LadderWindow window, string view, string rows)
		{
			// The tab is switched before the list is read; the returned list is the view's own, so
			// callers can poll it with runUntil while it fills (ClanLadderTests waits for Count ==
			// 4).
			field<TabPanel<LadderTabs>>(window, "_tabPabel").currentTab = LadderTabs.daily;
			return field<List<T>>(field<TView>(window, view), rows);
		}

		// the player ladder's window, its top's places and the clan view's as the prefab holds them
		private PlayerLadderElement[] openPlayerLadder(out LadderWindow window)
		{
			global::Core.IoCHelper.instantiate<LadderPresenter>().openLadder(LadderType.Player);
			window = _gui.getAllWindows<LadderWindow>().Last();
			PlayerLadderView view = field<PlayerLadderView>(window, "_playerLadder");
			ClanLadderView clans = field<ClanLadderView>(window, "_clanLadder");
			// The clan view also gets its three places, from its own clanPrefub, but only the
			// player view's places are returned.
			podium(clans, field<GameGUI.Windows.Ladder.ClanLadderElement>(clans, "clanPrefub"));
			return podium(view, field<PlayerLadderElement>(view, "userPrefab"));
		}

		[Fact]
		public void a_tournament_is_joined_from_its_preview_and_lists_its_entrants_with_the_player_last()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			// Creating the presenter is enough to open the preview window; no other call is made.
			global::Core.IoCHelper.instantiate<TournamentPresenter>();
			TournamentPreviewWindow preview = _gui.getAllWindows<TournamentPreviewWindow>().Last();
			Button enter = field<Button>(preview, "_enterButton");
			// The enter button must be both active and interactable before it is clicked; the wait
			// gives up after 5.
			Assert.True(_start.runUntil(() => enter.gameObject.activeSelf && enter.interactable, 5));

			enter.onClick.Invoke();
			Assert.True(_start.runUntil(() => _gui.getAllWindows<TournamentInfoWindow>().Count > 0));
			Assert.Equal(TournamentStatus.Active, player.state.tournaments.statused("weekly_cup"));
			GOTournamentAllData cup = player.state.tournaments.getAllData("weekly_cup");
			// Entering puts the player at place 4, and only entrant 2003, one place above, can be
			// attacked.
			Assert.Equal(4, cup.userById(player.id).place);
			List<UserWrapper> users = cup.usersWrapped(player.id);
			Assert.Equal(new[] { "2003" }, users.Where(x => x.isAttackable).Select(x => x.userId).ToArray());
			// Closed here so the next test sharing this start does not find the info window open.
			_gui.getAllWindows<TournamentInfoWindow>().Last().close(true, false);
		}

		[Fact]
		public void the_defence_team_is_set_from_the_players_heroes_and_an_unknown_hero_is_refused()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			GameGUI.Screens.IDefendersScreenModel model = _start.ioc.getClass<GameGUI.Screens.IDefendersScreenModel>();

			model.defendersChangeTeam(new List<string> { "gunner", "navigator" });
			Assert.True(_start.runUntil(() => player.state.defenders.team.Count == 2));
			Assert.Equal(new[] { "gunner", "navigator" }, player.state.defenders.team.Select(x => x.id).ToArray());
			// The first hero of the stored team is expected at level 3.
			Assert.Equal(3, player.state.defenders.team[0].l);

			model.defendersChangeTeam(new List<string> { "kraken" });
			// Nothing is awaited here: the condition is always false, so runUntil just runs for 2
			// before the team is checked as unchanged.
			_start.runUntil(() => false, 2);
			Assert.Equal(new[] { "gunner", "navigator" }, player.state.defenders.team.Select(x => x.id).ToArray());
		}
	}
}
