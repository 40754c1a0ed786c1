/*
 * Tests the event hero task on a HeroesStart that xUnit shares across the class as a fixture.
 * sendPair walks the real UI: the region's event button, the task window's prepare button, clicks
 * on two PrepareCards through their non-public ItemClick, then send. It waits first for one pair
 * in the scheduler's coupling, then for a sent pair. The tests then call the model's skipHeroTask
 * and claimHeroTask. A claim ends the task only after a skip, and the skip costs premium.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data.GameObjects;
using GameGUI;
using GameGUI.Windows.Events;
using Game.HeroTaskEvent;
using Game.Mission;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Heroes
{
	/// <summary>The event hero task from the region's event button: two heroes are picked in the prepare window, sent, and claimed after their time.</summary>
	public class EventHeroTaskTests : IClassFixture<HeroesStart>
	{
		private readonly HeroesStart _game;
		private readonly IEventHeroTaskModel _model;

		public EventHeroTaskTests(HeroesStart game)
		{
			_game = game;
			_model = game.start.ioc.getClass<IEventHeroTaskModel>();
			// the prepare window's tabs go after its "Divider", as in the real prefab
			GameObject window = Resources.Load<GameObject>("GUI/Dialogs/EventHeroTaskPrepareWindow");
			// The Divider is added to the loaded prefab only when it is missing, so building the
			// fixture's test class once per test adds it only once.
			if (window.transform.Find("Divider") == null)
				new GameObject("Divider").transform.SetParent(window.transform, false);
		}

		private Coupling coupling { get { return _game.player.state.scheduler_events.coupling; } }

		// a pair sent from the prepare window (the cards of its two heroes clicked, then its send button)
		private void sendPair(string hero1, string hero2)
		{
			IGUIManager gui = _game.start.ioc.getClass<IGUIManager>();
			RegionPresenter region = UnityEngine.Object.FindObjectOfType<RegionPresenter>();
			GlobalEventButton button = field<GlobalEventButton>(region, "_taskEventBtn");
			Assert.True(button.gameObject.activeSelf);
			field<Button>(button, "_button").onClick.Invoke();
			Assert.True(_game.start.runUntil(() => gui.currentWindow is EventHeroTaskWindow));
			_game.start.runUntil(() => false, 1); // its Start hooks its buttons
			field<Button>(gui.currentWindow, "_prepareButton").onClick.Invoke();
			Assert.True(_game.start.runUntil(() => gui.currentWindow is EventHeroTaskPrepareWindow));
			EventHeroTaskPrepareWindow prepare = (EventHeroTaskPrepareWindow) gui.currentWindow;

			// ItemClick is not public, so it is called by reflection with no arguments, as a click
			// on the card would call it.
			MethodInfo click = typeof(PrepareCard).GetMethod("ItemClick", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (string hero in new[] { hero1, hero2 })
			{
				// First picks the inventory card with that hero id and throws if there is none.
				click.Invoke(field<List<PrepareCard>>(prepare, "_inventoryItems").First(card => card.Data.id == hero), null);
			}
			// The two clicks form one pair in coupling.pairs. sended is set only after the send
			// button is pressed.
			Assert.True(_game.start.runUntil(() => coupling.pairs.Count == 1));
			field<Button>(prepare, "_send").onClick.Invoke();
			Assert.True(_game.start.runUntil(() => coupling.sended != null));
		}

		[Fact]
		public void a_pair_of_heroes_is_sent_and_claimed_after_its_time_for_its_card()
		{
			sendPair("gunner", "navigator");
			Assert.Equal(new[] { "gunner", "navigator" }, coupling.sended.pair);
			Assert.True(_game.player.state.heroes.by_id["gunner"].inLove());
			int exp = _game.player.state.heroes.by_id["captain"].exp;
			int premium = _game.player.state.wealth.premium;

			_model.skipHeroTask();
			// The premium drop is awaited because the skip is applied asynchronously, like every
			// other state change here.
			Assert.True(_game.start.runUntil(() => _game.player.state.wealth.premium < premium));
			Assert.Equal(premium - 36, _game.player.state.wealth.premium); // 3600 s at 0.01 a second
			_model.claimHeroTask();

			Assert.True(_game.start.runUntil(() => coupling.sended == null));
			// The claim gives captain, who was not sent, 5 exp. It also ends gunner's inLove state
			// and leaves the event active for another round.
			Assert.Equal(exp + 5, _game.player.state.heroes.by_id["captain"].exp);
			Assert.False(_game.player.state.heroes.by_id["gunner"].inLove());
			Assert.True(_model.isEventActive());
		}

		[Fact]
		public void a_sent_pair_is_not_claimed_before_its_end()
		{
			sendPair("gunner", "navigator");
			_model.claimHeroTask();
			// Two seconds pass after the early claim, to show that the pair stays sent and the
			// navigator stays inLove.
			_game.start.runUntil(() => false, 2);

			Assert.NotNull(coupling.sended);
			Assert.True(_game.player.state.heroes.by_id["navigator"].inLove());
			_model.skipHeroTask();
			_model.claimHeroTask();
			Assert.True(_game.start.runUntil(() => coupling.sended == null));
		}
	}
}
