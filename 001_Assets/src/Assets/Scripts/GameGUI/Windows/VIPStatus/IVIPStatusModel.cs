using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;

namespace GameGUI.Windows.VIPStatus
{
	/// <summary>
	/// VIP-статусы игрока: изменение данных и повышение уровня статуса, ещё не показанное игроку
	/// </summary>
	public interface IVIPStatusModel : IServerModel
	{
		event Action onDataUpdate;
		event Action<GOVIPStatusType, int> onLevelUp;

		/// <summary>Статусы, уровень которых вырос, а окно повышения ещё не показано</summary>
		List<GOVIPStatusType> levelUpdated { get; }

		void levelUpShown(List<GOVIPStatusType> shownTypes);
	}
}
