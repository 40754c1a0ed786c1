/*
 * Drives the region's bottom transition panel through its buttons. The first test starts a world
 * whose player has the pvp_lock flag, taps the pvp tab and expects a requirement tooltip and no
 * sub-buttons, while the quest tab stays unlocked. openDefenders is internal static so other test
 * classes can share it: it taps the pvp tab, then its defenders sub-button, and waits for a ready
 * DefendersScreen. The two defenders tests use it. One picks a full three-hero team in the prepare
 * window and pays for it. The other changes the team through the screen model and watches the
 * window's troops list follow.
 */
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using GameGUI;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.Panels.Transition;
using GameGUI.Screens;
using Game.Tests.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Gui
{
	/// <summary>The region's bottom panel when the player's flags lock a part of the game, and the screens its buttons open.</summary>
	public class BottomPanelTests
	{
		[Fact]
		public void a_tab_locked_by_its_flag_answers_with_a_requirement_tooltip_and_shows_no_buttons()
		{
			// Only the player's pvp_lock flag is set in the world parts. The quest tab is checked
			// as a control, to show that the flag locks pvp alone.
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"flags\": {\"pvp_lock\": 1}}}"))
			{
				Assert.True(start.toFirstRegion());
				TransitionPanel panel = SceneObjects.SceneObjectInstance<TransitionPanel>.instance;
				TransitionButton pvp = panel.transform.Find("pvp").GetComponent<TransitionButton>();
				Assert.True(pvp.locker.lockedNotNull());
				Assert.False(panel.transform.Find("quest").GetComponent<TransitionButton>().locker.lockedNotNull());

				pvp.button.onClick.Invoke();

				Assert.NotNull(pvp.GetComponentInChildren<Tooltip>());
				// Passing true to GetComponentInChildren includes inactive objects, so a
				// sub-button is found even while hidden, and activeInHierarchy then tells whether
				// the tab opened.
				Assert.False(panel.GetComponentInChildren<TransitionSubbutton>(true).gameObject.activeInHierarchy);
			}
		}

		/// <summary>The pvp tab's "defenders" button, tapped: the defenders screen with its window.</summary>
		internal static DefendersWindow openDefenders(ServerStart start)
		{
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			TransitionPanel panel = SceneObjects.SceneObjectInstance<TransitionPanel>.instance;
			panel.transform.Find("pvp").GetComponent<TransitionButton>().button.onClick.Invoke();
			// Sub-buttons are found with inactive ones included and picked by name. They are
			// tapped through OnPointerClick with a PointerEventData built on a null event system,
			// not through a Button's onClick.
			panel.GetComponentsInChildren<TransitionSubbutton>(true).Single(x => x.name == "defenders").button.OnPointerClick(new PointerEventData(null));
			Assert.True(start.runUntil(() => gui.currentScreen is DefendersScreen && gui.currentScreen.isReady));
			// Single fails the helper unless exactly one defenders window is open.
			return gui.getAllWindows<DefendersWindow>().Single();
		}

		[Fact]
		public void the_defenders_button_opens_the_defenders_screen_where_a_full_team_is_picked_and_set()
		{
			// gold for the change of the whole team (the three heroes' prices by their weights: 10870)
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"wealth\": {\"gold\": 12000}}}"))
			{
				Assert.True(start.toFirstRegion());
				start.closeWindows();
				IGUIManager gui = start.ioc.getClass<IGUIManager>();
				IPlayerState player = start.ioc.getClass<IPlayerState>();
				DefendersWindow window = openDefenders(start);
				field<Button>(window, "_prepareDefendersButton").onClick.Invoke();
				PrepareDefendersWindow prepare = null;
				// prepare is assigned inside the predicate, so the wait ends only once the current
				// window is a PrepareDefendersWindow and that same window is ready.
				Assert.True(start.runUntil(() => (prepare = gui.currentWindow as PrepareDefendersWindow) != null && prepare.isReady));
				PayElement accept = field<PayElement>(prepare, "_payButton");
				// Finds the carousel portrait whose hero id matches (Data may be null, hence ?.).
				// It sends a pointer click to the portrait's ButtonExtended and then makes it
				// check the click at once.
				void pick(string hero)
				{
					PrepareDefenderCarouselHeroPortrait item = prepare.GetComponentsInChildren<PrepareDefenderCarouselHeroPortrait>(true).Single(x => x.Data?.id == hero);
					ButtonExtended portrait = field<HeroPortrait>(item, "heroPortrait").GetComponent<ButtonExtended>();
					portrait.OnPointerClick(new PointerEventData(null));
					portrait.checkClickEventImmediately();
				}

				// two heroes: the team is not full, a tooltip says so and the window stays
				pick("captain");
				pick("gunner");
				// With two of the three heroes picked, accept adds exactly one tooltip under the
				// pay button and the prepare window stays current.
				accept.button.onClick.Invoke();
				Assert.Single(accept.GetComponentsInChildren<Tooltip>(true));
				Assert.Same(prepare, gui.currentWindow);

				pick("navigator");
				accept.button.onClick.Invoke();
				string[] team = { "captain", "gunner", "navigator" };
				// The saved team and the window's troops list both keep the order in which the
				// heroes were picked.
				Assert.True(start.runUntil(() => player.state.defenders.team.Count == 3));
				Assert.Equal(team, player.state.defenders.team.Select(x => x.id));
				Assert.Equal(team, ((ItemsListViewEventModel<PlayerHero>) field<ItemsListView>(window, "_troopsList").viewModel).current.Select(x => x.id));
			}
		}

		[Fact]
		public void a_defence_team_changed_to_fewer_heroes_shows_them_in_the_defenders_window()
		{
			using (ServerStart start = ServerStart.withWorldParts("{\"player\": {\"defenders\": {\"team\": [{\"id\": \"captain\", \"l\": 5}, {\"id\": \"gunner\", \"l\": 3}, {\"id\": \"navigator\", \"l\": 2}]}}}"))
			{
				Assert.True(start.toFirstRegion());
				start.closeWindows();
				DefendersWindow window = openDefenders(start);
				ItemsListViewEventModel<PlayerHero> troops = (ItemsListViewEventModel<PlayerHero>) field<ItemsListView>(window, "_troopsList").viewModel;
				Assert.Equal(3, troops.current.Count);

				// The team is changed through the screen model rather than the window, going from
				// 3 heroes to 2, to check that the open window follows a change of state.
				start.ioc.getClass<IDefendersScreenModel>().defendersChangeTeam(new List<string> { "captain", "gunner" });

				Assert.True(start.runUntil(() => troops.current.Count == 2));
				Assert.Equal(new[] { "captain", "gunner" }, troops.current.Select(x => x.id));
			}
		}
	}
}
