/*
 * Sets the taunt of the defence team and of a held building through TauntMessageSubWindow. listed
 * reads the message ids from the sub-window's available list, and pick calls onItemClicked with
 * the template whose message_id matches, skipping the button press. Both tests then wait for the
 * chosen id to land in the player's state and check it through ITauntMessageModel.
 */
using System.Linq;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.ListView;
using GameGUI.Screens;
using GameGUI.TauntMessage;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.PvP
{
	/// <summary>Taunt messages of the defence team and of a held building, picked in the taunt sub-window</summary>
	public class TauntTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;
		private readonly IPlayerState _player;

		public TauntTests(RegionStart region)
		{
			_start = region.start;
			_player = _start.ioc.getClass<IPlayerState>();
		}

		// the sub-window's list (the player's available taunts of its category) and a click on one of them
		private static string[] listed(TauntMessageSubWindow panel)
		{
			// The cast throws if the list's view model holds anything other than taunt templates.
			return ((ItemsListViewModel<TauntMessageTemplate>) field<ItemsListView>(panel, "_availableList").viewModel).getItems().Select(x => x.message_id).ToArray();
		}

		private static void pick(TauntMessageSubWindow panel, string id)
		{
			var list = field<ItemsListView>(panel, "_availableList");
			// The first argument is passed as null; the template is found by id in the same view
			// model that listed reads.
			panel.onItemClicked(null, ((ItemsListViewModel<TauntMessageTemplate>) list.viewModel).getItem(x => x.message_id == id), list);
		}

		[Fact]
		public void the_defence_teams_taunt_is_picked_on_the_defenders_screen_from_the_players_available_defenders_messages()
		{
			DefendersWindow window = Gui.BottomPanelTests.openDefenders(_start);
			// Clicking the message button shows the sub-window, which the field read then returns.
			field<Button>(window, "_messageSubWindowButton").onClick.Invoke();
			TauntMessageSubWindow panel = field<TauntMessageSubWindow>(window, "_messageSubWindow");

			Assert.Equal(new[] { "defenders_1" }, listed(panel));
			pick(panel, "defenders_1");
			Assert.True(_start.runUntil(() => _player.state.defenders.message == "defenders_1", 5));
			Assert.Equal("defenders_1", _start.ioc.getClass<ITauntMessageModel>().currentDefendersMessage);
			// After the pick the sub-window is hidden.
			Assert.False(panel.gameObject.activeSelf);
			window.onCloseButton(); // back to the region
			IGUIScreen screen = null;
			// Waits until the first region's screen is current and ready, so the other test of the
			// class starts from the region.
			Assert.True(_start.runUntil(() => (screen = _start.ioc.getClass<IGUIManager>().currentScreen) != null && screen.name == ServerStart.FirstRegion && screen.isReady));
		}

		[Fact]
		public void a_held_buildings_taunt_is_set_and_shown_on_the_building()
		{
			ITauntMessageModel model = _start.ioc.getClass<ITauntMessageModel>();
			// Loaded on its own with a null parent, without any defenders window.
			TauntMessageSubWindow panel = _start.ioc.getClass<IGUILoader>().loadPanel<TauntMessageSubWindow>(null);
			// The second argument of initBuilding is left null.
			panel.initBuilding("tavern_region_1", null);

			Assert.Equal(new[] { "pvp_site_1" }, listed(panel));
			pick(panel, "pvp_site_1");
			Assert.True(_start.runUntil(() => _player.state.pvp_buildings.by_id["tavern_region_1"].building_data.message == "pvp_site_1", 5));
			// delay is required by the out parameter, but only the message id is checked.
			int delay;
			Assert.Equal("pvp_site_1", model.nextMessage(MessageSource.Building, "tavern_region_1", out delay).messageId);
		}
	}
}
