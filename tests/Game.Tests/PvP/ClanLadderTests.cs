using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Ladder;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	using ClanLadderElement = GameGUI.Windows.Ladder.ClanLadderElement;
	using ClanLadderView = GameGUI.Windows.Ladder.ClanLadderView;

	/// <summary>The clan ladder from the start: the ladder window of the clans, as LadderPresenter opens it</summary>
	public class ClanLadderTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;

		/// <summary>
		/// One start is shared by all this class's tests: each test closes the window it opens.
		/// </summary>
		public ClanLadderTests(RegionStart region)
		{
			_start = region.start;
		}

		[Fact]
		public void the_clan_ladder_lists_the_worlds_clans_by_score_and_marks_the_players_clan()
		{
			LadderWindow window;
			// The rows' Data arrives later than the window opens, so the tests wait for the first
			// place.
			ClanLadderElement[] top = openClanLadder(out window);
			ClanLadderView view = field<ClanLadderView>(window, "_clanLadder");
			Assert.True(_start.runUntil(() => top[0].Data != null));
			// Ordered by score: 103 comes fourth, so it goes below the top.
			Assert.Equal(new[] { "104", "102", "101" }, top.Select(x => x.Data.id));
			Assert.Equal(new[] { 1, 2, 3 }, top.Select(x => x.Data.position));
			Assert.Equal("Sea Wolves", top[0].Data.clanInfo.name);
			// The player's clan, 101, is third.
			Assert.Equal(new[] { false, false, true }, top.Select(x => x.Data.isPlayerClan));
			// the rest below the top
			List<ClanLadderElement> rest = field<List<ClanLadderElement>>(view, "_clans");
			Assert.Equal(new[] { "103" }, rest.Select(x => x.Data.id));
			Assert.Equal(4, rest[0].Data.position);
			// Closed so that the next test's Last() finds its own window.
			window.close(true, false);
		}

		[Fact]
		public void the_clan_ladders_daily_tab_lists_the_clans_by_the_growth_of_their_power_today()
		{
			LadderWindow window;
			ClanLadderElement[] top = openClanLadder(out window);
			Assert.True(_start.runUntil(() => top[0].Data != null));
			// the day's rows, with no podium: the growth of each clan's power
			List<ClanLadderElement> rows = PvPTests.dailyRows<ClanLadderView, ClanLadderElement>(window, "_clanLadder", "_clans");
			Assert.True(_start.runUntil(() => rows.Count == 4)); // (the whole ladder: the global tab had only its fourth clan below the top)
			// The daily order (by growth) differs from the global one (by score).
			Assert.Equal(new[] { "103", "101", "104", "102" }, rows.Select(x => x.Data.id));
			// A growth of zero is shown without a sign.
			Assert.Equal(new[] { "+300", "+100", "+50", "0" }, rows.Select(x => field<TMPro.TextMeshProUGUI>(x, "clanPower").text));
			window.close(true, false);
		}

		// the clan ladder's window with the clan element and the three places of the top, as the window's prefab holds them (the
		// engine stand-in's blanks of the window's own prefab stop above the element's clan icon)
		private ClanLadderElement[] openClanLadder(out LadderWindow window)
		{
			// The presenter opens the window: the last one listed is the one just opened.
			global::Core.IoCHelper.instantiate<LadderPresenter>().openLadder(LadderType.Clan);
			window = _start.ioc.getClass<IGUIManager>().getAllWindows<LadderWindow>().Last();
			ClanLadderView view = field<ClanLadderView>(window, "_clanLadder");
			IGUILoader loader = _start.ioc.getClass<IGUILoader>();
			// The places are parented under the view so they sit in its hierarchy.
			GameObject holder = new GameObject("podium");
			holder.transform.SetParent(view.transform, false);
			ClanLadderElement[] top = Enumerable.Range(0, 3).Select(x => loader.loadPanel<ClanLadderElement>(holder.transform)).ToArray();
			// The view's own private field, so it is set by reflection.
			typeof(ClanLadderView).GetField("_specItms", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, top);
			// clanPrefub is declared on the view's base type, hence BaseType and both
			// visibilities.
			typeof(ClanLadderView).BaseType.GetField("clanPrefub", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(view, loader.loadPanel<ClanLadderElement>(holder.transform));
			return top;
		}
	}
}
