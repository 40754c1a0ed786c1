using System.Collections.Generic;
using System.Linq;
using Core;
using Game.Battle;
using Game.Clan.ClanWar;
using Game.Mission;
using Game.ShipsBattle;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Clan
{
	/// <summary>The ShipBattle screen's scene (ShipsBattleController and what it works with), opened as the region's clan war button opens it</summary>
	public static class ShipBattleScene
	{
		// The screen's scene as its scene file holds it beside the ShipBattle screen: a pool of ship prefabs for each side
		// (the controller takes one per player), the region presenter of the labels and panel, the camera, the state animator and the controller.
		public static ShipsBattleController sceneOf(ShipBattle screen, out ShipRegionPresenter region)
		{
			foreach (string pool in new[] { "FriendsShips_Pool", "FoesShips_Pool" })
			{
				GameObject ships = new GameObject(pool);
				// Three ships per pool cover the fixture's two friends (1001, 1002) and one foe
				// (1007).
				for (int i = 0; i < 3; i++)
					Object.Instantiate(Resources.Load<GameObject>("ShipsBattle/Ship"), ships.transform).AddComponent<BattleShip>();
			}
			region = Object.Instantiate(Resources.Load<GameObject>("ShipsBattle/ShipRegionPresenter")).AddComponent<ShipRegionPresenter>();
			Object.Instantiate(Resources.Load<GameObject>("ShipsBattle/Camera")).AddComponent<PlaneCameraController>();
			GameObject scene = new GameObject("ShipsBattleController");
			// The object stays inactive while the controller is added and given its fields. Unity
			// defers Awake and OnEnable on an inactive object, so the controller's start-up sees
			// the region presenter, the animator and the screen only once activated.
			scene.SetActive(false);
			ShipsBattleController controller = scene.AddComponent<ShipsBattleController>();
			set(controller, "_shipRegionPresenter", region);
			controller.stateAnim = scene.AddComponent<Animator>();
			controller.shipBattleScreen = screen;
			// Activating runs the controller's start-up with its fields in place; activating
			// before the three assignments above would run it without them.
			scene.SetActive(true);
			return controller;
		}

		private static void set(object target, string name, object value)
		{
			// GetField returns null for a misspelt name or a private field declared on a base
			// class, so the call then throws a NullReferenceException.
			target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>The region's clan war button pressed: the ShipBattle screen with its scene</summary>
		public static ShipsBattleController open(ClanWarStart start, out ShipBattle screen, out ShipRegionPresenter region)
		{
			IGUIManager gui = start.server.ioc.getClass<IGUIManager>();
			RegionPresenter presenter = Object.FindObjectOfType<RegionPresenter>();
			// The click is invoked directly, so the button's interactable state and any raycast
			// blocking are not exercised.
			field<Button>(field<ClanWarButton>(presenter, "_clanWarBtn"), "_attackButton").onClick.Invoke();
			ShipBattle opened = null;
			// The lambda assigns the screen it finds, so after the wait it holds the ShipBattle
			// that became current.
			Assert.True(start.server.runUntil(() => (opened = gui.currentScreen as ShipBattle) != null, 10));
			screen = opened;
			ShipsBattleController controller = sceneOf(screen, out region);
			// The fleets fill in after the scene is built, so waiting here keeps callers from
			// reading empty dictionaries.
			Assert.True(start.server.runUntil(() => field<Dictionary<string, Transform>>(controller, "_friendsFleet").Count > 0, 10));
			return controller;
		}

		public static ShipsBattleController.ClanWarPlayerState state(ShipsBattleController controller)
		{
			return field<ShipsBattleController.ClanWarPlayerState>(controller, "_currentState");
		}

		/// <summary>The screen's button: the search for a foe, his ship met at a meeting point, the battle waiting for the player's start</summary>
		public static void searchAndMeet(ClanWarStart start, ShipBattle screen, ShipsBattleController controller)
		{
			screen.stateButton.onClick.Invoke();
			// The state changes within the click itself, before any frame runs.
			Assert.Equal(ShipsBattleController.ClanWarPlayerState.search_opponent, state(controller));
			// The found state must come before the waiting state; the timeouts of 15 and 20 bound
			// each step.
			Assert.True(start.server.runUntil(() => state(controller) == ShipsBattleController.ClanWarPlayerState.opponent_found, 15));
			Assert.True(start.server.runUntil(() => state(controller) == ShipsBattleController.ClanWarPlayerState.waiting_for_start_battle, 20));
		}
	}

	/// <summary>The clan war's ship-battle screen, opened by the region's clan war button: its fleets, the war's counts and stats, a battle found and given up</summary>
	public class ClanWarShipsTests : IClassFixture<ClanWarStart>
	{
		private readonly ClanWarStart _start;

		public ClanWarShipsTests(ClanWarStart start)
		{
			_start = start;
		}

		private IGUIManager gui { get { return _start.server.ioc.getClass<IGUIManager>(); } }

		[Fact]
		public void the_clan_war_button_opens_the_ship_battle_with_a_ship_for_each_player_afloat_and_the_wars_counts()
		{
			Assert.True(_start.war.isClanInWar);
			ShipBattle screen;
			ShipRegionPresenter region;
			ShipsBattleController controller = ShipBattleScene.open(_start, out screen, out region);
			Dictionary<string, Transform> friends = field<Dictionary<string, Transform>>(controller, "_friendsFleet");
			Dictionary<string, Transform> foes = field<Dictionary<string, Transform>>(controller, "_foesFleet");
			Assert.Equal(new[] { "1001", "1002" }, friends.Keys.OrderBy(x => x));
			Assert.Equal(new[] { "1007" }, foes.Keys);
			Assert.Equal("1001", friends["1001"].GetComponent<BattleShip>().shipID);
			Assert.Equal(ShipsBattleController.ClanWarPlayerState.waiting, ShipBattleScene.state(controller));

			// the panel: the two clans of the war and the players afloat on each side
			ShipBattlePanel panel = field<ShipBattlePanel>(region, "_shipBattlePanel");
			Assert.True(_start.server.runUntil(() => panel.foeClanRating.gameObject.activeSelf, 10));
			// The regex takes the numbers between '>' and '<' in the rich text, friends first: "2"
			// players afloat for our clan, "1" for the foe.
			Assert.Equal(new[] { "2", "1" }, System.Text.RegularExpressions.Regex.Matches(panel.playersCount.text, @">(\d+)<").Select(x => x.Groups[1].Value));
			Assert.Equal("[Black...]", field<Text>(panel.friendClanInfo, "_clanName").text);

			// its stat button: the war's members by victories, each afloat or sunk
			field<Button>(region, "_openStat").onClick.Invoke();
			ClanWarStatWindow stat = null;
			Assert.True(_start.server.runUntil(() => (stat = gui.currentWindow as ClanWarStatWindow) != null, 10));
			// Inactive items are included, and items with no data are dropped.
			ClanWarMemberInfo[] members = stat.GetComponentsInChildren<GameGUI.Windows.Clan.ClanWarMemberItem>(true).Select(x => x.Data).Where(x => x != null).ToArray();
			Assert.Equal(new[] { "1001", "1002", "1007" }, members.Select(x => x.user.id).OrderBy(x => x));
			Assert.All(members, x => Assert.Equal(ClanWarMemberInfo.MemberState.alive, x.state));
			// Sorted by id, 1001 and 1002 are our clan and 1007 is the foe's.
			Assert.Equal(new[] { true, true, false }, members.OrderBy(x => x.user.id).Select(x => x.isOurClan));
			stat.close(true, false);

			// the screen's button starts the search (through a GUIClanWarMediator): the foe found, the two ships matched
			string[] matched = null;
			// The handler is attached before the search, so the match event cannot pass unseen.
			_start.war.onPlayersMatches += (friend, foe, attacker, animate) => matched = new[] { friend, foe, attacker };
			ShipBattleScene.searchAndMeet(_start, screen, controller);
			// The arguments are friend, foe and attacker, so 1001 attacks 1007.
			Assert.Equal(new[] { "1001", "1007", "1001" }, matched);
			Assert.True(friends["1001"].GetComponent<BattleShip>().isAttacker);
			Assert.False(foes["1007"].GetComponent<BattleShip>().isAttacker);

			// at the meeting point the button opens the battle's prepare window; closed, it gives the battle up: both ships free, the player waits
			screen.stateButton.onClick.Invoke();
			BattlePrepareWindow prepare = null;
			Assert.True(_start.server.runUntil(() => (prepare = gui.currentWindow as BattlePrepareWindow) != null, 10));
			string[] cancelled = null;
			// Subscribed before the close, since giving the battle up raises this event.
			_start.war.onBattleCancel += (attacker, defender, animate) => cancelled = new[] { attacker, defender };
			// (its close button works once the window is a moment open)
			Assert.True(_start.server.runUntil(() => { prepare.onBackButton(); return gui.currentWindow != prepare; }, 10));
			Assert.True(_start.server.runUntil(() => cancelled != null, 10));
			Assert.Equal(new[] { "1001", "1007" }, cancelled);
			Assert.True(_start.server.runUntil(() => ShipBattleScene.state(controller) == ShipsBattleController.ClanWarPlayerState.waiting, 10));
			// Giving the battle up clears the labels that marked the matched pair.
			Assert.Empty(field<System.Collections.IList>(region, "_matchLabels"));
		}
	}

	/// <summary>The war's last battle won on the ship-battle screen: the foe's ship sunk, the war's end window with its result and stats</summary>
	public class ClanWarEndTests : IClassFixture<ClanWarStart>
	{
		/// <summary>
		/// xUnit gives each test class its own ClanWarStart, so this class's ending of the war does
		/// not reach ClanWarShipsTests, which needs the clan still in war.
		/// </summary>
		private readonly ClanWarStart _start;

		public ClanWarEndTests(ClanWarStart start)
		{
			_start = start;
		}

		private IGUIManager gui { get { return _start.server.ioc.getClass<IGUIManager>(); } }

		[Fact]
		public void the_last_foe_sunk_on_the_ship_battle_ends_the_war_and_its_end_window_shows_the_victory_and_the_stats()
		{
			ShipBattle screen;
			ShipRegionPresenter region;
			ShipsBattleController controller = ShipBattleScene.open(_start, out screen, out region);
			ShipBattleScene.searchAndMeet(_start, screen, controller);
			Transform foe = field<Dictionary<string, Transform>>(controller, "_foesFleet")["1007"];

			// the battle that the screen's mediator found, fought and won (the battle screen's part: Battle tests)
			GUIClanWarMediator mediator = (GUIClanWarMediator) typeof(ShipsBattleController).GetField("_clanWarMediator", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			IBattleServer battle = field<IBattleServer>(mediator, "_battleServer");
			battle.sendStartBattle(false, null, null);
			// The battle must reach the under-attack state before its finish is sent.
			Assert.True(_start.server.runUntil(() => ShipBattleScene.state(controller) == ShipsBattleController.ClanWarPlayerState.under_attack_in_battle, 10));
			// The callback disposes whatever the finish hands it.
			battle.sendFinishBattle(new BattleResult { isWin = true, reason = BattleReason.Finish, enemy_killed = new[] { 0 }, team_killed = new int[0] }, x => x.Dispose());

			// the foe's ship goes down, and with the last foe the war ends: its end window, once the player is back on his region
			Assert.True(_start.server.runUntil(() => !foe.gameObject.activeSelf, 10));
			Assert.Equal(ShipsBattleController.ClanWarPlayerState.waiting, ShipBattleScene.state(controller));
			Assert.False(_start.war.isClanInWar);
			gui.openPreviousScreen(); // the screen's exit button
			// (the windows that the region shows first, a direct message, are closed as the player closes them)
			ClanWarEndWindow end = null;
			Assert.True(_start.server.runUntil(() =>
			{
				// Each pass closes any other window on top, until the end window is current.
				if (gui.currentWindow != null && !(gui.currentWindow is ClanWarEndWindow))
					gui.currentWindow.close();
				return (end = gui.currentWindow as ClanWarEndWindow) != null;
			}, 20));
			Assert.Equal("dialog/battle_end/title/victory", field<Text>(end, "_resultText").text);
			// After the win, our clan has "2" players afloat and the foe's clan "0".
			Assert.Equal(new[] { "2", "0" }, System.Text.RegularExpressions.Regex.Matches(field<ShipBattlePanel>(end, "_battlePanel").playersCount.text, @">(\d+)<").Select(x => x.Groups[1].Value));

			// its stat button (hooked in the window's Start): the player's victory, the foe sunk
			ClanWarStatWindow stat = null;
			Assert.True(_start.server.runUntil(() =>
			{
				// The button is clicked only while the end window is current, and again on later
				// frames until its Start has hooked the handler.
				if (gui.currentWindow == end)
					field<Button>(end, "_showStatButton").onClick.Invoke();
				return (stat = gui.currentWindow as ClanWarStatWindow) != null;
			}, 10));
			ClanWarMemberInfo[] members = stat.GetComponentsInChildren<GameGUI.Windows.Clan.ClanWarMemberItem>(true).Select(x => x.Data).Where(x => x != null).ToArray();
			// The first item is the member with the most victories, 1001 with its one win.
			Assert.Equal("1001", members[0].user.id);
			Assert.Equal(1, members[0].points);
			Assert.Equal(ClanWarMemberInfo.MemberState.destroyed, members.Single(x => x.user.id == "1007").state);
		}
	}
}
