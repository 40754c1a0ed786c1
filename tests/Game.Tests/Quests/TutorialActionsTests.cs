using System.Collections.Generic;
using Core;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.ScreenManagement;
using UnityEngine;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>The tutorial's client actions from a quest node (files/quests/tutorial_steps.json): the hand, the UI restricted, the story talk, the blocked scene, the tutorial battle.</summary>
	public class TutorialActionsTests
	{
		/// <summary>
		/// The panel is added as a child of the screen, keeping its local position.
		/// </summary>
		private static GameObject panel(string name, Transform screen)
		{
			var panel = new GameObject(name);
			panel.transform.SetParent(screen, false);
			return panel;
		}

		[Fact]
		public void a_node_shows_the_hand_on_the_chat_button_turns_two_panels_off_and_fades_a_third_out()
		{
			using ServerStart start = ServerStart.withActiveQuest("tutorial_steps", "point");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			// the region screen's panels; the node waits for its counter, set once the screen holds them
			GameObject chat = Platform.SceneUtils.objectByFuzzyPath("_chatBtn");
			// The three panels are siblings of the chat button, under its parent.
			GameObject a = panel("tutorial_panel_a", chat.transform.parent), b = panel("tutorial_panel_b", chat.transform.parent), c = panel("tutorial_panel_c", chat.transform.parent);
			// Both the counter and the counter_changed event are needed: the node reacts to the
			// event, then reads the counter.
			player.state.counters["tutorial_panels_ready"] = 1;
			start.ioc.getClass<IEventDispatcher>().executeEvent("counter_changed", null);
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("tutorial_steps_hidden")));

			TutorialHand hand = chat.transform.Find("hand_chat").GetComponent<TutorialHand>();
			// The hand's priority, 3, is set by the node.
			Assert.Equal(3, hand.objectPriority);
			Assert.False(a.activeSelf);
			Assert.False(b.activeSelf);
			// The third panel stays active but faded: its alpha is 0 and it no longer blocks
			// raycasts.
			Assert.True(c.activeSelf);
			Assert.Equal(0f, c.GetComponent<CanvasGroup>().alpha);
			Assert.False(c.GetComponent<CanvasGroup>().blocksRaycasts);

			// the hand stays until its removal event
			start.ioc.getClass<IEventDispatcher>().executeEvent("hand_remove", "hand_chat");
			Assert.True(start.runUntil(() => chat.transform.Find("hand_chat") == null, 5));
		}

		[Fact]
		public void a_node_tells_the_story_in_talk_windows_each_ending_its_action_when_closed_and_blocks_a_scenes_opening()
		{
			using ServerStart start = ServerStart.withActiveQuest("tutorial_steps", "talk", "block");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			var tried = new List<string>();
			// The listener is added before the region opens, so the try below is recorded.
			start.ioc.getClass<IEventDispatcher>().addEventListener("try_open_screen", name => tried.Add((string) name));
			Assert.True(start.toFirstRegion());

			// the scene stays closed: the screen manager asks the quest system first
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("tutorial_steps_blocked")));
			start.ioc.getClass<IScreenManager>().setScreen("sc_region_3");
			Assert.True(start.runUntil(() => tried.Count > 0, 5));
			// Exactly one try is recorded, and it is for the blocked scene.
			Assert.Equal(new[] { "sc_region_3" }, tried);
			Assert.Equal("sc_region_1", gui.currentScreen.name);

			// the talk waits for the map's idle moment: the windows that open over the map are closed
			Assert.True(start.runUntil(() =>
			{
				// Every other window is closed. Only a Talk is left open.
				if (gui.currentWindow != null && !(gui.currentWindow is Talk))
					gui.currentWindow.close(true, false);
				return gui.currentWindow is Talk;
			}));
			Talk talk = (Talk) gui.currentWindow;
			Assert.Equal("tutorial_steps_talk_start", talk.textObj.text);
			Assert.False(player.state.flags.ContainsKey("tutorial_steps_talk_1"));
			// a tap closes the shown text (Talk.Update: close(), which waits out the dialog's first moments)
			Assert.True(start.runUntil(() => { talk.close(); return player.state.flags.ContainsKey("tutorial_steps_talk_1"); }));
			// The next line of the talk is a new Talk window, not the same one.
			Assert.True(start.runUntil(() => gui.currentWindow is Talk && gui.currentWindow != talk));
			Talk last = (Talk) gui.currentWindow;
			Assert.Equal("tutorial_steps_talk_end", last.textObj.text);
			Assert.False(player.state.flags.ContainsKey("tutorial_steps_talk_done"));
			// the last talk ends its action once the letterbox is gone
			Assert.True(start.runUntil(() => { last.close(); return player.state.flags.ContainsKey("tutorial_steps_talk_done"); }));
			// The letterbox has finished: it is no longer appearing.
			Assert.False(Game.SceneObjects.SceneObjectInstance<GUICanvasGlobalContainer>.instance.letterBox.appearing);
		}

		[Fact]
		public void a_node_opens_the_tutorial_battles_prepare_window_points_at_the_hero_who_hates_the_enemy_and_the_attack_starts_the_battle()
		{
			using ServerStart start = ServerStart.withActiveQuest("tutorial_steps", "battle");
			Battle.BattleFightTests.shotsWithHeroPlaces();
			// spanish_soldier is in the list because it is the enemy model.
			foreach (string model in new[] { "captain", "gunner", "navigator", "spanish_soldier" })
				Battle.BattleFightTests.withBones(model);
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			Assert.True(start.toFirstRegion());
			// Open windows are closed first, so the prepare window becomes the current one.
			Assert.True(start.closeWindows());
			// the portraits of two of the player's heroes (the prepare window's lists build none headless: their item prefabs
			// are blank): the soldier hates the natives, the navigator (as the captain and the gunner) the spanish
			Transform canvas = Game.SceneObjects.SceneObjectInstance<GUICanvasGlobalContainer>.instance.transform;
			foreach (string id in new[] { "spanish_soldier", "navigator" })
				new GameObject("HeroPortrait_" + id).AddComponent<RectTransform>().SetParent(canvas, false);
			player.state.counters["tutorial_battle_ready"] = 1;
			start.ioc.getClass<IEventDispatcher>().executeEvent("counter_changed", null);

			// the prepare window of the tutorial battle, its enemies those the node names; the hand on the portrait of the
			// first hero who hates an enemy's faction
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("tutorial_steps_hate_hand")));
			var prepare = (GameGUI.Windows.BattlePrepareWindow) gui.currentWindow;
			// The navigator hates the spanish enemy and gets the hand. The soldier hates only the
			// natives, so it gets none.
			Assert.NotNull(canvas.Find("HeroPortrait_navigator/hate_hand").GetComponent<TutorialHand>());
			Assert.Null(canvas.Find("HeroPortrait_spanish_soldier/hate_hand"));
			// The enemy party read back from the global buffer: only the spanish_soldier named by
			// the node.
			Assert.Equal(new[] { "spanish_soldier" }, System.Array.ConvertAll(start.ioc.getClass<IGlobalBuffer>().getDataOfType<Data.GameObjects.GOHero[]>(GlobalBufferType.LastEnemyParty), hero => hero.HeroName));

			// the attack starts the battle without the server
			prepare.transform.Find("_battleButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			// The battle scene may take up to 30 s to load.
			Assert.True(start.runUntil(() => Object.FindObjectOfType<BattleScreen>() != null, 30));
		}
	}
}
