using System;

using Core;

using GameGUI;

namespace Game.PvP.Building
{
	public static class PvPBuildingHelper
	{
		private const string LogTag = "PvPBuildingHelper";

		/// <summary>
		/// Бой за здание модели (после её превью): бой ведёт GUIBuildingMediator
		/// </summary>
		public static void startBattle(IPvPBuildingModel model, Action onBattleStarted, Action<string> onError)
		{
			var building = model.lastState;
			if (building == null || !building.available)
			{
				onError?.Invoke("dialog/message/description/pvp_building_unavailable");
				return;
			}

			var mediator = IoCHelper.instantiate<GUIBuildingMediator>();
			mediator.initBattle(model.buildingType, new Battle.BattleFlowParameters(), onBattleStarted);
		}

		/// <summary>
		/// Ошибка сервера или боя по зданию: сообщение игроку
		/// </summary>
		public static void onError(string error)
		{
			TheGame.ioc.getClass<ILog>(false).LogError(LogTag, error);
			MessageBoxWindow.showError(error);
		}
	}
}
