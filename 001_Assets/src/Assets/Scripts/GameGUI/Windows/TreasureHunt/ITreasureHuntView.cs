using System;
using System.Collections.Generic;

using Data.GameObjects;

namespace GameGUI.Windows.TreasureHunt
{
	/// <summary>
	/// Окно Охоты за сокровищами: охоты на выбор, таймер события, журнал
	/// </summary>
	public interface ITreasureHuntView : IGUIDialog, IGUIView, ICarouselFactory<TreasureHuntEventElementInfo>
	{
		/// <summary>В бой в выбранной охоте (id охоты)</summary>
		event Action<string> onFight;
		/// <summary>Выбрать охоту (id охоты)</summary>
		event Action<string> onSelect;

		void setData(List<TreasureHuntEventElementInfo> data);
		void updateData();
		void updateTimer(long timeLeft);
		/// <summary>
		/// th_log fills the journal part of the window; updateTimer only refreshes the event timer.
		/// </summary>
		void updateLog(List<GOTreasureHuntLogItem> th_log);
	}
}
