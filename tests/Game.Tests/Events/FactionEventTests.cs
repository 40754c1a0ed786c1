using System.Collections.Generic;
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
	/// <summary>The faction event's window: its check passes the milestones the counters reach, the free reward is claimed</summary>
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
			int gold = player.state.wealth.gold;

			global::Core.IoCHelper.instantiate<FactionEventPresenter>();
			FactionEventWindow window = _start.ioc.getClass<IGUIManager>().getAllWindows<FactionEventWindow>()[0];
			// the free, premium and real-money offers and the milestones' tab, as the window's prefab holds them
			IGUILoader loader = _start.ioc.getClass<IGUILoader>();
			List<FactionEventRewardOfferItem> offers = field<List<FactionEventRewardOfferItem>>(window, "_factionEventRewardOfferItems");
			for (int i = 0; i < 3; i++)
				offers.Add(loader.loadPanel<FactionEventRewardOfferItem>(window.transform));
			field<ScrollRect>(window, "_scrollRect").content = new GameObject("goals").AddComponent<RectTransform>();
			typeof(TabPanel).GetField("_prefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(field<TabPanel>(window, "_tabPanel"), loader.loadPanel<FactionEventTabButton>(window.transform));

			// the window's check: 7 battles won pass the first milestone (goal 5, +500 gold), not the second (goal 15)
			Assert.True(_start.runUntil(() => model.faction_event.cur_milestone == 1, 5));
			Assert.Equal(1, model.getMilestoneAfterCheck());
			Assert.True(model.faction_event.freeRewardAvalible);
			Assert.Equal(gold + 500, player.state.wealth.gold);

			// the free reward's claim button
			field<Button>(offers[0], "_claimBtn").onClick.Invoke();
			Assert.True(_start.runUntil(() => !model.faction_event.freeRewardAvalible, 5));
			Assert.Equal(gold + 800, player.state.wealth.gold);
		}
	}
}
