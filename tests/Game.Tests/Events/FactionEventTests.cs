using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.FactionEvent;
using Game.Tests.PvP;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.FactionEvent;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Events
{
	/// <summary>The faction event's window: its check passes the milestones the counters reach, the free reward is claimed, the premium offer bought</summary>
	public class FactionEventTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;

		public FactionEventTests(RegionStart region)
		{
			_start = region.start;
		}

		[Fact]
		public void the_faction_events_window_passes_the_reached_milestone_and_its_free_reward_is_claimed()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			IFactionEventModel model = _start.ioc.getClass<IFactionEventModel>();
			// (the other test's window may have run the check that passes the first milestone: its 500 gold)
			int gold = player.state.wealth.gold - (model.faction_event.cur_milestone == 1 ? 500 : 0);
			FactionEventWindow window = openWindow();
			List<FactionEventRewardOfferItem> offers = field<List<FactionEventRewardOfferItem>>(window, "_factionEventRewardOfferItems");

			// the window's check: 7 battles won pass the first milestone (goal 5, +500 gold), not the second (goal 15)
			Assert.Equal(1, model.faction_event.cur_milestone);
			Assert.Equal(1, model.getMilestoneAfterCheck());
			Assert.True(model.faction_event.freeRewardAvalible);
			// The check alone adds the milestone's 500.
			Assert.Equal(gold + 500, player.state.wealth.gold);

			// the free reward's claim button
			field<Button>(offers[0], "_claimBtn").onClick.Invoke();
			Assert.True(_start.runUntil(() => !model.faction_event.freeRewardAvalible, 5));
			// The claim adds another 300, 800 in all over the baseline.
			Assert.Equal(gold + 800, player.state.wealth.gold);
		}

		[Fact]
		public void the_premium_offer_of_the_passed_milestone_is_bought_once()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			IFactionEventModel model = _start.ioc.getClass<IFactionEventModel>();
			FactionEventWindow window = openWindow();
			List<FactionEventRewardOfferItem> offers = field<List<FactionEventRewardOfferItem>>(window, "_factionEventRewardOfferItems");
			int premium = player.state.wealth.premium;

			// the first milestone's offer: 10 premium for 30
			field<PayElement>(offers[1], "_buyBtn").button.onClick.Invoke();
			Assert.True(_start.runUntil(() => !model.faction_event.premRewardAvalible, 5));
			// The balance rises by a net 20, the offer's price and reward taken together.
			Assert.Equal(premium + 20, player.state.wealth.premium);

			// bought: a second purchase is refused
			bool refused = false;
			// The second purchase goes through the model directly, since the offer is no longer
			// available.
			model.buyReward(answer => refused = answer.error);
			Assert.True(_start.runUntil(() => refused, 5));
			Assert.Equal(premium + 20, player.state.wealth.premium);
		}

		// Opens the window with the free, premium and real-money offers and the milestones' tab, as the window's prefab holds them
		private FactionEventWindow openWindow()
		{
			// All windows are closed first, so the window opened next is the last one listed.
			Assert.True(_start.closeWindows());
			global::Core.IoCHelper.instantiate<FactionEventPresenter>();
			// Last() takes the window that was just opened.
			FactionEventWindow window = _start.ioc.getClass<IGUIManager>().getAllWindows<FactionEventWindow>().Last();
			IGUILoader loader = _start.ioc.getClass<IGUILoader>();
			List<FactionEventRewardOfferItem> offers = field<List<FactionEventRewardOfferItem>>(window, "_factionEventRewardOfferItems");
			// Three offers, in order: free (0), premium (1) and real money (2).
			for (int i = 0; i < 3; i++)
				offers.Add(loader.loadPanel<FactionEventRewardOfferItem>(window.transform));
			// The scroll content and the tab prefab are supplied here, as the window's prefab
			// holds them.
			field<ScrollRect>(window, "_scrollRect").content = new GameObject("goals").AddComponent<RectTransform>();
			typeof(TabPanel).GetField("_prefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field<TabPanel>(window, "_tabPanel"), loader.loadPanel<FactionEventTabButton>(window.transform));
			// the window shows the event once its check is answered
			Assert.True(_start.runUntil(() => field<FactionEventInfoWrapper>(window, "_data") != null, 5));
			return window;
		}
	}
}
