using System.Collections.Generic;
using System.Linq;
using Game.Auxiliary;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.ListView;
using GameGUI.Windows.Sites;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	/// <summary>PvP buildings ("sites") from the pvp menu's sites button (SitesPresenter)</summary>
	public class SitesTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;

		public SitesTests(RegionStart region)
		{
			_start = region.start;
		}

		[Fact]
		public void the_sites_window_lists_the_buildings_and_the_owner_claims_a_buildings_income_once_its_time_is_out()
		{
			IPlayerState player = _start.ioc.getClass<IPlayerState>();
			global::Core.IoCHelper.instantiate<SitesPresenter>();
			SitesWindow window = _start.ioc.getClass<IGUIManager>().getAllWindows<SitesWindow>().Last();
			ItemsListViewModel<SiteWrapper> sites = field<ItemsListViewModel<SiteWrapper>>(window, "_sitesViewModel");
			// The buildings arrive after the window opens.
			Assert.True(_start.runUntil(() => sites.getItems().Count > 0, 5));

			// a building held by another player is listed, its inheritor (no state yet) is not
			Assert.Equal(new[] { "fort_region_1", "tavern_region_1" }, sites.getItems().Select(x => x.id));
			// The fort belongs to another player, and the tavern to the player.
			Assert.Equal(new[] { false, true }, sites.getItems().Select(x => x.userIsOwner));

			// the owner's claim: the template's rewards, the income's time starts again
			int gold = player.state.wealth.gold;
			RecompenseHelper reward = null;
			window.onClaimReward("tavern_region_1", x => reward = x);
			Assert.True(_start.runUntil(() => reward != null, 5));
			Assert.Equal(120, reward.gold);
			Assert.Equal(gold + 120, player.state.wealth.gold);
			// Claiming starts the income's time again from 7200.
			Assert.Equal(7200, player.state.pvp_buildings.by_id["tavern_region_1"].building_data.time_left_until_reward);

			// an income not yet due is refused (an error answer leaves the claim's by-name route waiting: one refusal only)
			List<RecompenseHelper> more = new List<RecompenseHelper>();
			window.onClaimReward("tavern_region_1", more.Add);
			// Gives time for an answer to arrive: none must come.
			_start.runUntil(() => false, 2);
			Assert.Empty(more);
			Assert.Equal(gold + 120, player.state.wealth.gold);
		}
	}
}
