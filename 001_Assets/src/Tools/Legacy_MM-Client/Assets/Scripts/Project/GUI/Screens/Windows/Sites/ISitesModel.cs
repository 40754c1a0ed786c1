using System;
using System.Collections.Generic;

using Game;

namespace GameGUI.Windows.Sites
{
	/// <summary>
	/// Модель списка PvP-зданий: здания игрока из state.pvp_buildings и шаблонов, атака и получение дохода
	/// </summary>
	public interface ISitesModel : IServerModel, IDisposable
	{
		event Action onSiteUpdated;

		IList<SiteWrapper> sites { get; }

		/// <summary>Запросить превью закрытых зданий (один раз)</summary>
		void init();

		void attackPvPBuilding(string buildingType, Action onDone, Action onBattleStarted, Action<string> onError);
		void claimReward(string buildingType, Action<Game.Auxiliary.RecompenseHelper> onDone, Action<string> onError);
	}
}
