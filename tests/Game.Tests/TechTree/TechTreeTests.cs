using System.Linq;
using Game.TechTree;
using Game.Tests.PvP;
using Game.Tests.Utilities;
using GameGUI;
using GameGUI.Windows.TechTree;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.TechTree
{
	/// <summary>The ship's tech tree from the start: the ship's screen, a cabin's buff upgraded, its time skipped, the prices</summary>
	public class TechTreeTests : IClassFixture<RegionStart>
	{
		private readonly ServerStart _start;
		private readonly IGUIManager _gui;
		private readonly IPlayerState _player;

		/// <summary>
		/// The start is shared by the class's tests, so each one reads its starting values from the
		/// state instead of assuming them.
		/// </summary>
		public TechTreeTests(RegionStart region)
		{
			_start = region.start;
			_gui = _start.ioc.getClass<IGUIManager>();
			_player = _start.ioc.getClass<IPlayerState>();
		}

		// the ship's screen, as the menu opens it, and the upgrade window of a cabin's buff
		private ShipUpgradeWindow openBuff(string buff)
		{
			// The screen may still be open from an earlier call, and it is not opened twice.
			if (!(_gui.currentScreen is TechTreeScreen))
			{
				TechTreeScreen.openPlayerShip();
				Assert.True(_start.runUntil(() => _gui.currentScreen is TechTreeScreen));
			}
			((TechTreeScreen) _gui.currentScreen).openUpgradeBuff(buff);
			// Last is the window just opened, as earlier ones may still be listed.
			ShipUpgradeWindow window = _gui.getAllWindows<ShipUpgradeWindow>().Last();
			// One step lets the window fill its pay elements before they are read.
			_start.runUntil(() => false, 1);
			return window;
		}

		[Fact]
		public void a_cabin_buff_is_upgraded_for_its_tech_points_and_its_time_skipped_for_premium()
		{
			int techPoints = _player.state.wealth.tech_points;
			int premium = _player.state.wealth.premium;
			ShipUpgradeWindow window = openBuff("hero_hp");
			PayElement upgrade = field<PayElement>(window, "upgrade");
			// Level 1 of hero_hp costs 5 tech points.
			Assert.Equal(5, upgrade.required.tech_points);

			upgrade.button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.updating_buff != null));
			Assert.Equal("hero_hp", _player.state.tech_tree.updating_buff.name);
			Assert.Equal(techPoints - 5, _player.state.wealth.tech_points);

			// an hour left at half a premium a minute
			PayElement skip = field<PayElement>(window, "skipUpgrade");
			Assert.True(_start.runUntil(() => skip.required != null && skip.required.premium > 0));
			// 60 minutes × 0.5 = 30 premium. The range allows for rounding up on a part of a
			// minute.
			Assert.InRange(skip.required.premium, 30, 31);
			skip.button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.buffs["hero_hp"].current_lvl == 1));
			Assert.Null(_player.state.tech_tree.updating_buff);
			// Exactly 30 is charged, whatever the shown price rounded to.
			Assert.Equal(premium - 30, _player.state.wealth.premium);
			window.close(true, false);
		}

		// upgrades the buff a level and skips its time, through its window
		private void upgradeAndSkip(string buff)
		{
			// The level is read before the upgrade, so the wait below can look for the next level.
			int level = _player.state.tech_tree.buffs[buff].current_lvl;
			ShipUpgradeWindow window = openBuff(buff);
			field<PayElement>(window, "upgrade").button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.updating_buff != null));
			PayElement skip = field<PayElement>(window, "skipUpgrade");
			Assert.True(_start.runUntil(() => skip.required != null && skip.required.premium > 0));
			skip.button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.buffs[buff].current_lvl == level + 1));
			window.close(true, false);
		}

		[Fact]
		public void a_locked_buff_is_unlocked_and_an_upgrade_without_the_tech_points_is_refused_and_spends_nothing()
		{
			// the ship's tech points go into the first buff to its last level
			while (_player.state.tech_tree.buffs["hero_hp"].current_lvl < _player.state.tech_tree.buffs["hero_hp"].max_level)
				upgradeAndSkip("hero_hp");
			// Upgrading hero_hp to its last level uses up every tech point.
			Assert.Equal(0, _player.state.wealth.tech_points);

			// the second buff opens for nothing (its level 0 is free and takes no time)
			ShipUpgradeWindow window = openBuff("hero_dmg");
			Assert.Equal(Data.GameObjects.TechTreeBuffStatus.locked, _player.state.tech_tree.buffs["hero_dmg"].status);
			field<PayElement>(window, "upgrade").button.onClick.Invoke();
			Assert.True(_start.runUntil(() => _player.state.tech_tree.buffs["hero_dmg"].status == Data.GameObjects.TechTreeBuffStatus.unlocked));
			window.close(true, false);

			// its level 1 costs 5 tech points: the window's check refuses it, so does the server
			window = openBuff("hero_dmg");
			PayElement upgrade = field<PayElement>(window, "upgrade");
			Assert.Equal(5, upgrade.required.tech_points);
			upgrade.button.onClick.Invoke();
			// The window refuses on its own check and shows a warning instead of sending.
			Assert.NotNull(upgrade.internalWarning);
			// The request the window held back is sent straight through the model, so the server's
			// refusal is tested as well.
			_start.ioc.getClass<ITechTreeModel>().buffLevelUp("hero_dmg", TechTreeBuffWrapper.BuffLevelUpMethod.upgrade);
			// Two steps leave room for the server's answer before nothing is found changed.
			_start.runUntil(() => false, 2);
			Assert.Null(_player.state.tech_tree.updating_buff);
			Assert.Equal(0, _player.state.tech_tree.buffs["hero_dmg"].current_lvl);
			Assert.Equal(0, _player.state.wealth.tech_points);
			window.close(true, false);
		}
	}
}
