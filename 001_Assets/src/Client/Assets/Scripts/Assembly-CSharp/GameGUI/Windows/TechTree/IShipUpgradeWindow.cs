/*
 * Contract for the ship buff upgrade window. The presenter pushes the level and bonus, either as
 * one value or as per-card maps, along with requirement states, status, prices and a countdown. It
 * listens to the upgrade and skip clicks, each of which carries a string.
 */
using System;
using System.Collections.Generic;

using Game.Auxiliary;
using Game.TechTree;

namespace GameGUI.Windows.TechTree
{
	/// <summary>
	/// Окно улучшения бафа корабля: уровень и бонус, требования, цена улучшения и пропуска таймера
	/// </summary>
	public interface IShipUpgradeWindow : IGUIDialog, IGUIView
	{
		event Action<string> onUpgradeClick;
		event Action<string> onSkipClick;

		bool isLocked { set; }

		void update(string buffId, int lvl, int buffBonus, int nextBuffBonus);
		void update(string buffId, int lvl, Dictionary<string, int> cardBonuses, Dictionary<string, int> nextCardBonuses);
		void setRequements(Dictionary<string, bool> requements, List<int> requirementsValues);
		void setUpgStatus(UpgradeStatus status);
		void setUpgradePrice(RecompenseHelper price);
		void setSkipPrice(RecompenseHelper price);
		void setUpgradeTime(long remain, long duration, Action<TimeSpan> onUpdate);
	}
}
