/*
 * Quest flow checks that share one game start through an xUnit class fixture: Start creates a
 * ServerStart and moves it to the first region once for the whole class, and each test's
 * constructor checks that move and takes the player state from the container. Because the start is
 * shared, flags, wealth and quest records changed by one test stay for the next. Each test waits
 * on runUntil for game-side changes and asserts that the wait succeeded.
 */
using System;
using System.Linq;
using GameGUI.Windows.Quests;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Quest;
using Game.Tests.Utilities;
using Xunit;

namespace Game.Tests.Quests
{
	/// <summary>The server's quest graphs run on the client (QuestController through GameModel), the quests window's claim and daily reset.</summary>
	public class QuestTests : IClassFixture<QuestTests.Start>
	{
		/// <summary>
		/// xUnit builds one Start for the class and disposes it after the last test. The result of
		/// toFirstRegion is stored rather than asserted, so the constructor can fail every test on
		/// it.
		/// </summary>
		public class Start : IDisposable
		{
			public readonly ServerStart server = new ServerStart();
			public readonly bool atFirstRegion;

			public Start()
			{
				atFirstRegion = server.toFirstRegion();
			}

			public void Dispose()
			{
				server.Dispose();
			}
		}

		private readonly ServerStart _start;
		private readonly IPlayerState _player;

		public QuestTests(Start start)
		{
			Assert.True(start.atFirstRegion);
			_start = start.server;
			_player = _start.ioc.getClass<IPlayerState>();
		}

		[Fact]
		public void the_servers_quest_graph_runs_node_by_node_through_its_actions_and_condition()
		{
			// The dug flag is awaited first. The map flags are then checked with no wait, so they
			// must already be set, and found without missing shows which branch the condition
			// took.
			Assert.True(_start.runUntil(() => _player.state.flags.ContainsKey("lost_treasure_dug")));

			Assert.True(_player.state.flags.ContainsKey("lost_treasure_map_found"));
			Assert.False(_player.state.flags.ContainsKey("lost_treasure_map_missing"));
			Assert.True(_start.runUntil(() => _player.state.quests.current["lost_treasure"].status == QuestStatus.finished));
			Assert.Equal(QuestNodeStatus.finished, _player.state.quests.current["lost_treasure"].nodes["dig"].status);
		}

		[Fact]
		public void the_library_reads_client_and_server_action_lists_and_drops_an_action_id_no_class_carries()
		{
			GOQuestPhase find = _start.ioc.getClass<IQuestLibrary>().getQuest("lost_treasure").nodes["find_map"];
			GOQuestPhase dig = _start.ioc.getClass<IQuestLibrary>().getQuest("lost_treasure").nodes["dig"];

			// The action names are compared as an ordered sequence: condition, event, delay,
			// event.
			Assert.Equal(new[] { "active_quest_condition", "event", "delay", "event" }, find.init["client"].Select(action => action.actionDataName));
			ActiveQuestConditionData condition = (ActiveQuestConditionData) find.init["client"][0].actionData;
			Assert.Equal(("first_voyage", 1, 3), (condition.questName, condition.trueCondition, condition.falseCondition));
			FlagChangeActionData flag = (FlagChangeActionData) find.init["server"].Single().actionData;
			Assert.Equal(("lost_treasure_seen", true), (flag.id, flag.activate));
			Assert.Equal(new[] { "event" }, dig.init["client"].Select(action => action.actionDataName));
			// Both factories return null for dig_with_shovel, an id no class carries, and dig's
			// client list holds only its event.
			Assert.Null(new QuestActionsDataFactory().create("dig_with_shovel"));
			Assert.Null(new QuestActionsFactory().create("dig_with_shovel"));
		}

		[Fact]
		public void the_quests_window_claims_a_finished_quests_reward_and_restarts_the_daily_quests_for_premium()
		{
			global::Core.IoCHelper.instantiate<QuestsPresenter>();
			// The presenter opens the quests window, and the cast throws if another window is
			// current.
			QuestsWindow window = (QuestsWindow) _start.ioc.getClass<GameGUI.IGUIManager>().currentWindow;
			IQuestsModel model = _start.ioc.getClass<IQuestsModel>();
			UnityEngine.GameObject resetButton = window.transform.Find("_resetButton").gameObject;
			Assert.True(resetButton.activeSelf);
			// The shown cost of 10 is the premium the reset takes later, checked as premium - 10.
			Assert.Equal("10", window.transform.Find("_resetCost").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Contains(model.quests, quest => quest.template.id == "daily_battles" && quest.isFinished);
			long gold = _player.state.wealth.gold;
			long premium = _player.state.wealth.premium;

			RecompenseHelper reward = null;
			// onClaim answers through callbacks. The test waits until the success callback sets
			// reward, then expects 150 gold added and the quest moved to completed.
			model.onClaim("daily_battles", recompense => reward = recompense, null);
			Assert.True(_start.runUntil(() => reward != null));
			Assert.Equal(150, reward.gold);
			Assert.Equal(gold + 150, _player.state.wealth.gold);
			Assert.True(_player.state.quests.completed.ContainsKey("daily_battles"));
			Assert.DoesNotContain(model.quests, quest => quest.template.id == "daily_battles" && quest.isFinished);

			// The reset puts daily_battles back as an active current quest, drops it from
			// completed, takes 10 premium and hides the button.
			resetButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.quests.current.ContainsKey("daily_battles")));
			Assert.Equal(QuestStatus.active, _player.state.quests.current["daily_battles"].status);
			Assert.False(_player.state.quests.completed.ContainsKey("daily_battles"));
			Assert.Equal(premium - 10, _player.state.wealth.premium);
			Assert.False(resetButton.activeSelf);

			string error = null;
			// A second claim of the restarted, still active quest goes to the error callback with
			// quest_not_finished.
			model.onClaim("daily_battles", recompense => { }, type => error = type);
			Assert.True(_start.runUntil(() => error != null));
			Assert.Equal("quest_not_finished", error);
		}

		[Fact]
		public void a_tutorial_step_points_at_the_regions_chat_button_and_blocks_the_rest_of_the_screen()
		{
			global::Core.IoCHelper.instantiate<QuestsPresenter>();
			UnityEngine.Transform canvas = GameGUI.GUICanvasGlobalContainer.globalCanvas.transform;
			Func<UnityEngine.Transform> blocker = () => canvas.Find("Blocker_for_all_but__chatBtn");
			Assert.True(_start.runUntil(() => blocker() != null, 5));

			// As the last sibling, the blocker draws over the canvas's other children. Anchors
			// from zero to one stretch it over the whole canvas.
			Assert.Equal(canvas.childCount - 1, blocker().GetSiblingIndex());
			UnityEngine.RectTransform cover = (UnityEngine.RectTransform) blocker();
			Assert.Equal((UnityEngine.Vector2.zero, UnityEngine.Vector2.one), (cover.anchorMin, cover.anchorMax));
			// The true argument lets GetComponentInChildren find the particle system even on an
			// inactive child.
			Assert.NotNull(Platform.SceneUtils.objectByFuzzyPath("_chatBtn").GetComponentInChildren<UnityEngine.ParticleSystem>(true));
			Assert.False(_player.state.flags.ContainsKey("tutorial_chat_done"));
			QuestsWindow window = (QuestsWindow) _start.ioc.getClass<GameGUI.IGUIManager>().currentWindow;
			bool closed = false;
			window.onClosed += _ => closed = true;
			// The close is awaited through onClosed, with the same limit of 5 as the blocker wait.
			window.close(true);
			Assert.True(_start.runUntil(() => closed, 5));
		}
	}
}
