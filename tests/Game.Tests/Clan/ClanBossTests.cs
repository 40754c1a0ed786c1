using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Data.GameObjects;
using Game.Battle;
using Game.Clan.Event;
using Game.Tests.Battle;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Clan
{
	/// <summary>The clan boss raid (its boss running): the window as the region's boss opens it, the raid's fight, its players' points, the clan's boss list</summary>
	public class ClanBossTests : IClassFixture<ClanStart>
	{
		private const string Boss = "clan_boss_kraken";

		private readonly ClanStart _start;

		public ClanBossTests(ClanStart start)
		{
			_start = start;
			// The fixture is shared by the class but the constructor runs for every test, so the
			// raid is only activated when no boss event exists yet.
			if (raid == null)
			{
				IoCHelper.instantiate<ClanPresenter>().showClan(); // the clan's league (the raid's goals)
				// The league must be known before activation, since it sets the raid's goals.
				Assert.True(_start.server.runUntil(() => _start.server.ioc.getClass<ILeagueModel>().myLeague == "bronze", 10));
				_start.server.ioc.getClass<IClanEventsModel>().activateEvent(Boss);
				Assert.True(_start.server.runUntil(() => raid != null, 10));
			}
		}

		/// <summary>
		/// Looked up anew on every read, so it always reflects the latest server state.
		/// </summary>
		private static ClanEventWrapper raid { get { return ClanEventWrapper.getClanEventByType(ClanEventType.boss); } }

		// the region's boss tapped (RegionObjectsInteractor: GUIBossMediator.initBattle), its raid previewed: the boss window
		private GUIBossMediator bossWindow(out BossView view)
		{
			var mediator = IoCHelper.instantiate<GUIBossMediator>();
			mediator.initBattle(Boss, new BattleFlowParameters());
			BossWindow window = _start.window<BossWindow>();
			view = window.GetComponent<BossView>();
			Assert.True(_start.server.runUntil(() => window.safeTimer.isSafe, 5)); // a window closes half a second after it opens
			return mediator;
		}

		// the boss window's fight button, then the prepare window's battle
		private BattleResult fight()
		{
			BossView view;
			GUIBossMediator mediator = bossWindow(out view);
			field<Button>(view, "_fightButton").onClick.Invoke();
			return fight(mediator);
		}

		// the prepare window, the battle on the screen fought by the controller (auto: the player's taps aside) to its end,
		// battle_finish answered. The raid's prepare window hides its auto battle: its button's handler is the window's attack,
		// through the raid's time check (a raid near its end asks first), as an auto battle
		private BattleResult fight(GUIBossMediator mediator)
		{
			Assert.True(_start.server.runUntil(() => _start.gui.currentWindow is BattlePrepareWindow, 10));

			// A raid can have several enemy sets, so every set's heroes get bones, not only the
			// first.
			BattleFightTests.shotsWithHeroPlaces();
			foreach (string id in _start.player.state.heroes.team)
				BattleFightTests.withBones(_start.player.state.heroes.by_id[id].goHero);
			foreach (HeroesPack set in field<List<HeroesPack>>(mediator, "_enemies"))
				foreach (GOHero enemy in set.heroes)
					BattleFightTests.withBones(enemy);
			field<Button>(_start.gui.currentWindow, "_autoBattleButton").onClick.Invoke();
			// The same tactics panel move as in BattleFightTests, needed before the battle can
			// run.
			Assert.True(_start.server.runUntil(() => UnityEngine.Object.FindObjectOfType<BattleScreen>() != null, 20));
			BattleScreen screen = UnityEngine.Object.FindObjectOfType<BattleScreen>();
			var tactics = new GameObject("TacticsPanel");
			tactics.transform.SetParent(screen.transform, false);
			screen.tacticsPlaceholder.transform.SetParent(tactics.transform, false);
			BattleResult result = field<BattleResult>(mediator, "_battleResult");
			// The result arrives before the end window, and both are waited for.
			Assert.True(_start.server.runUntil(() => result.resultDataReceived, 240));
			Assert.True(_start.server.runUntil(() => _start.gui.currentWindow is BattleEndWindow, 10));
			// The end window is closed so the next fight or window starts from the region.
			_start.gui.currentWindow.close(true, false);
			return result;
		}

		[Fact]
		public void the_raids_fight_counts_the_players_attack_and_adds_the_points_of_the_stages_beaten()
		{
			// The counters are read before the fight to compare against afterwards.
			int attacks = raid.getPlayerAttack(), points = raid.getPlayerValue(), value = raid.eventData.value;
			BattleResult result = fight();

			// Points are counted from the enemy sets killed, through a wrapper for the same boss.
			int beaten = new ClanEventWrapper(Boss).getProgressPointsBySet(result.enemySetKilled);
			// The server updates the raid later, so the test waits on the attack count before
			// reading the values.
			Assert.True(_start.server.runUntil(() => raid.getPlayerAttack() == attacks + 1, 10));
			Assert.Equal(points + beaten, raid.getPlayerValue());
			Assert.Equal(value + beaten, raid.eventData.value);
		}

		[Fact]
		public void the_stat_button_of_a_fought_raid_lists_the_clans_members_by_their_points()
		{
			// Tests run in no fixed order. The stat button only appears once the player has
			// fought, so one fight is made here if none has been.
			if (raid.getPlayerAttack() == 0)
				fight();
			BossView view;
			bossWindow(out view);
			Button stat = field<Button>(view, "_statButton");
			Assert.True(stat.gameObject.activeSelf);

			stat.onClick.Invoke();
			BossStatWindow window = _start.window<BossStatWindow>();
			// the list's carousel (UserView's: EventMemberView hides it behind an unused field of the same name)
			FieldInfo carousel = typeof(UserView<EventMemberItem, EventMemberInfo>).GetField("_carousel", BindingFlags.Instance | BindingFlags.NonPublic);
			List<EventMemberInfo> members = ((Carousel<EventMemberInfo>) carousel.GetValue(field<EventMemberView>(window, "_members"))).data;
			Assert.Equal(new HashSet<string>(_start.player.state.clan.members.Keys), new HashSet<string>(members.Select(x => x.userId)));
			Assert.Equal(raid.getPlayerValue(), members.Single(x => x.userId == _start.player.id).points);
			// Positions run 1 to n with no gaps or ties.
			Assert.Equal(Enumerable.Range(1, members.Count), members.Select(x => x.position));
			// Member names load after the list, so they are waited for.
			Assert.True(_start.server.runUntil(() => members.All(x => x.member.user != null), 10)); // their names, loaded
			Assert.Equal("Billy Bones", members.Single(x => x.userId == "1002").member.user.data.name);
		}

		[Fact]
		public void the_raid_is_fought_from_its_row_of_the_boss_list()
		{
			IoCHelper.instantiate<BossListPresenter>();
			BossListWindow window = _start.window<BossListWindow>();
			// The template row is a child too (hence the inactive search), so it is excluded,
			// leaving exactly one real row.
			BossViewItem row = window.GetComponentsInChildren<BossViewItem>(true).Single(x => x != field<BossViewItem>(window, "_bossItem"));
			int points = raid.getPlayerValue();

			// the row's fight starts the raid's battle without the boss window
			field<Button>(row, "_fightButton").onClick.Invoke();
			// The mediator is reached through the row's onAttack delegate: its target holds the
			// _bossMediator that runs the fight.
			BattleResult result = fight(field<GUIBossMediator>(field<System.Action>(row, "onAttack").Target, "_bossMediator"));

			// The waited sum is both the arrival of the update and its check.
			Assert.True(_start.server.runUntil(() => raid.getPlayerValue() == points + new ClanEventWrapper(Boss).getProgressPointsBySet(result.enemySetKilled), 10));
		}

		[Fact]
		public void the_clans_boss_list_shows_a_row_for_its_boss_with_the_running_raids_fight_button()
		{
			IoCHelper.instantiate<BossListPresenter>(); // the clan panel's "clan_boss" button (TransitionPanel)
			BossListWindow window = _start.window<BossListWindow>();
			BossViewItem template = field<BossViewItem>(window, "_bossItem");
			BossViewItem row = window.GetComponentsInChildren<BossViewItem>(true).Single(x => x != template);
			Assert.True(field<Button>(row, "_fightButton").gameObject.activeSelf);
			Assert.False(field<Button>(row, "_activateButton").gameObject.activeSelf);
		}
	}

	/// <summary>The boss window before its raid: the leader's activate button starts it, no fight yet, no points to list</summary>
	public class ClanBossActivationTests : IClassFixture<ClanStart>
	{
		/// <summary>
		/// A ClanStart of its own, since xUnit gives each class its own fixture instance, so here
		/// the raid has not yet been activated.
		/// </summary>
		private readonly ClanStart _start;

		public ClanBossActivationTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void the_leaders_activate_button_starts_the_raid_and_the_window_offers_its_fight_without_stats()
		{
			IoCHelper.instantiate<ClanPresenter>().showClan(); // the clan's league (the raid's goals)
			Assert.True(_start.server.runUntil(() => _start.server.ioc.getClass<ILeagueModel>().myLeague == "bronze", 10));
			IoCHelper.instantiate<GUIBossMediator>().initBattle("clan_boss_kraken", new BattleFlowParameters());
			BossWindow window = _start.window<BossWindow>();
			BossView view = window.GetComponent<BossView>();
			Assert.True(field<Button>(view, "_activateButton").gameObject.activeSelf);
			Assert.False(field<Button>(view, "_fightButton").gameObject.activeSelf);

			field<Button>(view, "_activateButton").onClick.Invoke();
			Assert.True(_start.server.runUntil(() => field<Button>(view, "_fightButton").gameObject.activeSelf, 10));
			Assert.Equal(ClanEventWrapper.ClanEventState.activated, ClanEventWrapper.getClanEventByType(ClanEventType.boss).state);
			Assert.False(field<Button>(view, "_activateButton").gameObject.activeSelf);
			// Stats only show after a fight, and none has been made in this world.
			Assert.False(window.statButton.gameObject.activeSelf);
		}
	}

	/// <summary>Another clan's lobby shows its stash and what a war on it would capture</summary>
	public class EnemyStashTests : IClassFixture<ClanStart>
	{
		private readonly ClanStart _start;

		public EnemyStashTests(ClanStart start)
		{
			_start = start;
		}

		[Fact]
		public void another_clans_lobby_shows_its_stash_and_the_share_a_war_would_capture()
		{
			IoCHelper.instantiate<ClanPresenter>().showClanLobby("102");
			ClanWindow window = _start.window<ClanWindow>();
			// The stash text is waited on because the other clan's data loads from the server.
			Assert.True(_start.server.runUntil(() => field<TMPro.TextMeshProUGUI>(window.stashView, "_stashValue").text == GUIUtils.formatNumber(1200, false), 10));
			var war = ClanGOHelper.playerClanData.war; // the coefficients of files/clans.json "war"
			// The capture is recomputed from the loaded war coefficients rather than written as a
			// fixed number, so changes to the war data do not break the test.
			int capture = Mathf.RoundToInt(1200 * (Mathf.Atan(1200 / war.stash_steal_coef_1 * Mathf.Deg2Rad) / war.stash_steal_coef_2 + war.stash_steal_coef_3));
			Assert.Equal(GUIUtils.formatNumber(capture, false), field<TMPro.TextMeshProUGUI>(window.stashView, "_captureValue").text);
			Assert.True(window.stashView.gameObject.activeSelf);
		}
	}
}
