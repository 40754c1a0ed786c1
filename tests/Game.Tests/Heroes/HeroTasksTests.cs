/*
 * Exercises hero tasks through the IHeroTasksModel resolved from the class's shared HeroesStart
 * fixture, reading the results back from the player's state: the task's entry in
 * hero_tasks.active, gold and premium, and whether a hero is on duty. Each test starts a task with
 * a team of hero ids, waits with runUntil until its status turns to run, then claims it or skips
 * it. A condition that never holds, as in runUntil(() => false, 2), lets the game run to that
 * limit so that replies and timers can come in.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.HeroTask;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Heroes
{
	/// <summary>Hero tasks from the quest menu's "hero_tasks" button: a hero of the task's rarity is sent, the task is claimed after its time.</summary>
	public class HeroTasksTests : IClassFixture<HeroesStart>
	{
		private readonly HeroesStart _game;
		private readonly IHeroTasksModel _model;

		public HeroTasksTests(HeroesStart game)
		{
			_game = game;
			_model = game.start.ioc.getClass<IHeroTasksModel>();
		}

		/// <summary>
		/// Yields null once the task is no longer in the active list, which is how the first test
		/// sees that its claim has gone through.
		/// </summary>
		private HeroTaskData task(string id)
		{
			HeroTaskData data;
			return _game.player.state.hero_tasks.active.TryGetValue(id, out data) ? data : null;
		}

		[Fact]
		public void a_hero_task_is_started_with_a_hero_of_its_rarity_and_claimed_after_its_time()
		{
			// Instantiating the presenter opens the tasks list window, which becomes the GUI
			// manager's current window.
			IoCHelper.instantiate<HeroTasksPresenter>();
			Assert.IsType<HeroTasksListWindow>(_game.start.ioc.getClass<IGUIManager>().currentWindow);
			HeroTaskWrapper scout = _model.tasks.Single(t => t.id == "scout_the_bay");
			PlayerHero gunner = _game.player.state.heroes.by_id["gunner"];
			// With the Effective tab the gunner meets scout_the_bay's requirement and the
			// navigator does not, so only the gunner makes a valid team for it.
			Assert.True(HeroTasksPresenter.meetsTabAndRequirement(BattlePrepareWindow.Tabs.Effective, gunner, scout.data));
			Assert.False(HeroTasksPresenter.meetsTabAndRequirement(BattlePrepareWindow.Tabs.Effective, _game.player.state.heroes.by_id["navigator"], scout.data));

			_model.start("scout_the_bay", new List<string> { "gunner" });

			// The start is not applied at once, so the test waits for the status to change rather
			// than reading it straight after the call.
			Assert.True(_game.start.runUntil(() => task("scout_the_bay").status == HeroTaskData.Status.run));
			Assert.Equal(new[] { "gunner" }, task("scout_the_bay").run_team);
			// A hero sent on a task is marked on duty, and the claim later frees it.
			Assert.True(_game.player.state.heroes.by_id["gunner"].isOnDuty());
			Assert.Equal(new[] { "gunner" }, _model.tasks.Single(t => t.id == "scout_the_bay").runTeam.Select(h => h.id));

			int gold = _game.player.state.wealth.gold;
			_game.start.runUntil(() => false, 2); // the task's second
			Game.Auxiliary.RecompenseHelper reward = null;
			// The callback gets the reward separately from the state change, which is why it is
			// waited for on its own further down.
			_model.claim("scout_the_bay", r => reward = r);

			Assert.True(_game.start.runUntil(() => task("scout_the_bay") == null));
			// The claim both removes the task from the player's state and drops it from the
			// model's task list, adding its 150 gold.
			Assert.Equal(gold + 150, _game.player.state.wealth.gold);
			Assert.False(_game.player.state.heroes.by_id["gunner"].isOnDuty());
			Assert.DoesNotContain(_model.tasks, t => t.id == "scout_the_bay");
			Assert.True(_game.start.runUntil(() => reward != null));
			Assert.Equal(150, reward.gold);
		}

		[Fact]
		public void a_running_task_is_not_claimed_before_its_end()
		{
			_model.start("guard_the_ship", new List<string> { "navigator" });
			Assert.True(_game.start.runUntil(() => task("guard_the_ship").status == HeroTaskData.Status.run));
			int gold = _game.player.state.wealth.gold;

			// Claimed while it is still running: after waiting, the task, the gold and the
			// navigator's duty are all as they were.
			_model.claim("guard_the_ship", r => { });
			_game.start.runUntil(() => false, 2);

			Assert.NotNull(task("guard_the_ship"));
			Assert.Equal(gold, _game.player.state.wealth.gold);
			Assert.True(_game.player.state.heroes.by_id["navigator"].isOnDuty());
		}

		[Fact]
		public void a_running_task_is_skipped_from_its_list_item_for_its_skip_cost()
		{
			// chart_the_reef: two hours with a rare hero, skipped for 19.5 premium (20 shown)
			int premium = _game.player.state.wealth.premium;
			// Skipping a task that was never started does nothing: it stays open and no premium is
			// taken.
			_model.skip("chart_the_reef");
			_game.start.runUntil(() => false, 2);
			Assert.Equal(HeroTaskData.Status.open, task("chart_the_reef").status);
			Assert.Equal(premium, _game.player.state.wealth.premium);

			_model.start("chart_the_reef", new List<string> { "captain" });
			Assert.True(_game.start.runUntil(() => task("chart_the_reef").status == HeroTaskData.Status.run));
			// The list is opened only after the task runs, so that its item exists to show the
			// skip button.
			IoCHelper.instantiate<HeroTasksPresenter>();
			HeroTaskItem item = null;
			Assert.True(_game.start.runUntil(() => (item = ((HeroTasksListWindow) _game.start.ioc.getClass<IGUIManager>().currentWindow).GetComponentsInChildren<HeroTaskItem>(true).FirstOrDefault(i => i.data.id == "chart_the_reef")) != null));
			// The charge below matches this shown figure: premium drops by 20, not 19.5.
			Assert.Equal("20", field<UnityEngine.UI.Text>(item, "_skipCost").text);

			UnityEngine.UI.Button skip = field<UnityEngine.UI.Button>(item, "_skipButton");
			Assert.True(skip.gameObject.activeSelf);
			skip.onClick.Invoke();

			// A skipped task becomes complete but stays in the active list, unlike a claimed one.
			Assert.True(_game.start.runUntil(() => task("chart_the_reef").status == HeroTaskData.Status.complete));
			Assert.Equal(premium - 20, _game.player.state.wealth.premium);
		}
	}
}
