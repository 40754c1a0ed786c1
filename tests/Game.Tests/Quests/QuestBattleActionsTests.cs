using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using Game.Battle;
using Game.Tests.Utilities;
using GameGUI;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Quests
{
	/// <summary>A quest node's client actions in battle (files/quests/battle_actions.json) and in the shop (shop_swap.json).</summary>
	public class QuestBattleActionsTests
	{
		// the shots of the battle's sequences and the heroes' bones, as the real prefabs hold them (see BattleFightTests)
		private static void withBattlePrefabs()
		{
			// Both helpers edit the loaded shot and hero prefabs in place, so they run before the
			// region opens and the node's battle loads those prefabs.
			Battle.BattleFightTests.shotsWithHeroPlaces();
			foreach (string model in new[] { "captain", "gunner", "navigator" })
				Battle.BattleFightTests.withBones(model);
		}

		private static GUIInfoTactic.TacticParamMeta tacticParam()
		{
			// Each info parameter needs both a back image and a text, each on its own GameObject.
			return new GUIInfoTactic.TacticParamMeta { back = new GameObject("Back").AddComponent<UnityEngine.UI.Image>(), text = new GameObject("Text").AddComponent<UnityEngine.UI.Text>() };
		}

		[Fact]
		public void a_node_sets_the_team_starts_the_encounters_battle_waits_for_the_tactics_shown_and_chosen_and_resumes_the_shot()
		{
			using ServerStart start = ServerStart.withWorldParts(@"{""player"": {""flags"": {""tactics"": 1}, ""quests"": {""current"": {""battle_actions"":
				{""status"": ""active"", ""start_quest"": 1764547300, ""nodes"": {""fight"": {""status"": ""active"", ""needs_client_actions"": ""init""}}}}}}}");
			withBattlePrefabs();
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			bool shotResumed = false;
			// The listener is added before the region opens, so the resumed shot's shot_played
			// event cannot fire before anyone listens.
			start.ioc.getClass<IEventDispatcher>().addEventListener("shot_played", x => shotResumed = true);
			Assert.True(start.toFirstRegion());

			// set_team_on_client, then start_battle: the encounter's battle straight on its screen (no preview, no prepare)
			Assert.True(start.runUntil(() => Object.FindObjectOfType<BattleScreen>() != null, 30));
			// The node's team, in this order: captain, then navigator.
			Assert.Equal(new[] { "captain", "navigator" }, player.state.heroes.team);
			BattleScreen screen = Object.FindObjectOfType<BattleScreen>();
			// The tactics placeholder is moved under a TacticsPanel child of the screen, before
			// the battle is reported ready.
			var tactics = new GameObject("TacticsPanel");
			tactics.transform.SetParent(screen.transform, false);
			screen.tacticsPlaceholder.transform.SetParent(tactics.transform, false);
			Assert.True(start.runUntil(() => BattleController.instance != null && BattleController.instance.isBattleReady, 30));
			// team_set has ended by now, but tactics_showed must not. The later wait then shows
			// that it is the showing that ends it.
			Assert.True(player.state.flags.ContainsKey("battle_actions_team_set"));
			Assert.False(player.state.flags.ContainsKey("battle_actions_tactics_showed"));

			// the tactics' info parameters (damage, rage...) of the screen's tactic icons, as the real prefab holds them
			foreach (TacticIcon icon in field<List<TacticIcon>>(screen, "_tacticIcons").Append(field<TacticIcon>(screen, "_currentTacticPlayer")).Append(field<TacticIcon>(screen, "_currentTacticEnemy")))
				icon.GetComponent<GUIInfoTactic>().parameters = new[] { tacticParam(), tacticParam() };
			// the sequence's tactics shot shows the tactics (tactics_showed ends), the player picks one (tactic_selected ends)
			new GameObject("ShowTactics").AddComponent<ShowTactics>().Trigger();
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("battle_actions_tactics_showed")));
			Assert.False(player.state.flags.ContainsKey("battle_actions_tactic_selected"));
			// Picks the first tactic icon. tactic_selected ends only with the pick, never with the
			// showing alone.
			screen.selectTactic(0);
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("battle_actions_resumed")));
			Assert.True(player.state.flags.ContainsKey("battle_actions_tactic_selected"));
			// Checked after the resumed flag, because shot_played comes from the shot that the
			// pick resumes.
			Assert.True(shotResumed);
		}
	
		[Fact]
		public void a_node_swaps_an_item_of_the_open_shop_for_another_that_its_next_showing_lists_in_its_place()
		{
			using ServerStart start = ServerStart.withActiveQuest("shop_swap", "swap");
			IPlayerState player = start.ioc.getClass<IPlayerState>();
			Assert.True(start.toFirstRegion());
			Assert.True(start.closeWindows());
			// the chest item's title and back, as the real prefab holds them
			var chest = field<global::Game.Store.ChestShopItem>(Resources.Load<global::Game.Store.ShopWindow>("GUI/Dialogs/ShopWindow"), "_chestItemPrefab");
			new GameObject("Title").transform.SetParent(field<GameObject>(chest, "_chancesContainer").transform, false);
			new GameObject("Back").AddComponent<RectTransform>().SetParent(field<GameObject>(chest, "_descriptionContainer").transform, false);
			global::Game.Store.StoreHelper.showStore(global::Game.Store.ProductCategory.heroes);
			IGUIManager gui = start.ioc.getClass<IGUIManager>();
			Assert.True(start.runUntil(() => player.state.flags.ContainsKey("shop_swap_done")));

			// the swap holds on the open shop: its content read again lists the other item in the place of the first
			var shop = (global::Game.Store.ShopWindow) gui.currentWindow;
			Assert.Equal("captains_chest", shop.swapItems["wooden_chest"]);
			global::Game.Store.StoreHelper.updateStoreContent(shop);
			Engine.frame();
			string[] shown = shop.GetComponentsInChildren<global::Game.Store.ShopIItem>().Where(x => x.Data != null).Select(x => x.Data.itemId).ToArray();
			Assert.DoesNotContain("wooden_chest", shown);
			Assert.Equal(2, shown.Count(x => x == "captains_chest"));
		}
	}
}
