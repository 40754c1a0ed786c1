using System;
using System.Collections.Generic;

using Game;
using Game.Auxiliary;
using Game.Requirements;

using Server;

namespace GameGUI.Windows.TreasureHunt
{
	/// <summary>
	/// Модель Охоты за сокровищами: состояние события игрока (state.thunt), запуск охоты, журнал, награда.
	/// </summary>
	public interface ITreasureHuntModel : IServerModel, IRequirementExtractor, IDisposable
	{
		event Action onDataUpdate;
		event Action onMissionDataUpdate;
		event Action onLogUpdate;
		event Action onEventFinished;

		/// <summary>Длительность текущего события (секунды)</summary>
		long duration { get; }

		void runEvent(string id, Action<ServerAnswer> callback = null);
		void getLog();
		void claim(Action<RecompenseHelper> onDone);

		bool isEventsActive();
		bool isEventsAvalible();
		bool isEventAvalible(string id);
		bool hasCurrentReward();

		void loadLogUsersInfo(Action onLoad);
		long getTimeLeft();
		List<Requirement> getRequirements();
	}
}
