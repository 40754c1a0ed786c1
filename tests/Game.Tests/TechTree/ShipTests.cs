using System.Linq;
using Game.TechTree;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.Chat;
using GameGUI.Windows.TechTree;
using UnityEngine;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.TechTree
{
	/// <summary>The start with gold for a new ship and the sloop's first buff at its last level (15 tech points spent)</summary>
	public sealed class ShipyardStart : System.IDisposable
	{
		/// <summary>
		/// 25000 gold covers the brigantine's 20000 checked below.
		/// </summary>
		public readonly ServerStart start = ServerStart.withWorldParts(
			@"{""player"": {""wealth"": {""gold"": 25000}, ""tech_tree"": {""buffs"": {""hero_hp"": {""current_lvl"": 2}}}}}");

		public ShipyardStart()
		{
			Assert.True(start.toFirstRegion());
		}

		public void Dispose()
		{
			start.Dispose();
		}
	}

	/// <summary>The player's ship: renamed from the ship's window, a new one bought (TechTreeModel, the tech-tree messages)</summary>
	public class ShipTests : IClassFixture<ShipyardStart>
	{
		private readonly ServerStart _start;
		private readonly IPlayerState _player;

		/// <summary>
		/// The fixture is shared by both tests, so state carries between them. The rename test
		/// returns to the previous screen for that reason.
		/// </summary>
		public ShipTests(ShipyardStart shipyard)
		{
			_start = shipyard.start;
			_player = _start.ioc.getClass<IPlayerState>();
		}

		[Fact]
		public void the_ship_is_renamed_from_its_window_once_the_keyboard_is_done()
		{
			IGUIManager gui = _start.ioc.getClass<IGUIManager>();
			TechTreeScreen.openPlayerShip();
			Assert.True(_start.runUntil(() => gui.currentScreen is TechTreeScreen));
			ShipInfoWindow window = gui.getAllWindows<ShipInfoWindow>().Last();
			CustomInputField name = field<CustomInputField>(window, "_newShipNameField");

			// the player taps the name, types on the device's keyboard and is done
			name.Select();
			// Both the field and the keyboard get the text, as a real device would fill them.
			name.text = "Sea Hawk";
			TouchScreenKeyboard keyboard = name.getkeyBoard();
			keyboard.text = "Sea Hawk";
			keyboard.status = TouchScreenKeyboard.Status.Done;
			Assert.True(_start.runUntil(() => _player.state.tech_tree.ship_name == "Sea Hawk"));
			// A condition that never holds, with a limit of 1, just advances one step, so the
			// field can be refreshed from the state.
			_start.runUntil(() => false, 1);
			Assert.Equal("Sea Hawk", name.text);
			gui.openPreviousScreen();
		}

		[Fact]
		public void a_new_ship_is_bought_for_its_gold_its_buffs_locked_and_half_the_old_ships_tech_points_refunded()
		{
			int gold = _player.state.wealth.gold;
			int techPoints = _player.state.wealth.tech_points;
			ITechTreeModel model = _start.ioc.getClass<ITechTreeModel>();
			// Half of the 15 tech points spent is 7.5, which comes to 8.
			Assert.Equal(8, model.getRefundCount());

			model.buyNewShip("brigantine");
			Assert.True(_start.runUntil(() => model.currentShip == "brigantine"));
			Assert.Equal(gold - 20000, _player.state.wealth.gold);
			Assert.Equal(techPoints + 8, _player.state.wealth.tech_points);
			// The old ship's buffs are dropped and only the new ship's first buff remains.
			Assert.Equal(new[] { "hero_crit" }, _player.state.tech_tree.buffs.Keys);
			Assert.Equal(Data.GameObjects.TechTreeBuffStatus.locked, _player.state.tech_tree.buffs["hero_crit"].status);
			Assert.Equal(new[] { "hero_crit" }, model.getCurrentBuffs());

			// the ship the player has is not bought again
			model.buyNewShip("brigantine");
			// Two steps leave room for an answer. The gold must stay where the first purchase left
			// it.
			_start.runUntil(() => false, 2);
			Assert.Equal(gold - 20000, _player.state.wealth.gold);
		}
	}
}
