using System;
using System.Collections.Generic;

namespace GameGUI.Windows.Sites
{
	/// <summary>
	/// Окно списка PvP-зданий (сайтов). Действия со строк списка приходят через эти делегаты
	/// (строка находит окно через SceneUtils.sendMessageUp&lt;ISitesView&gt;).
	/// </summary>
	public interface ISitesView : IGUIDialog, IGUIView
	{
		/// <summary>Перелететь к зданию на карте (тип здания)</summary>
		Action<string> onTransportToBuilding { get; set; }
		/// <summary>Напасть на здание (тип здания)</summary>
		Action<string> onAttackPvPBuilding { get; set; }
		/// <summary>Забрать доход здания (тип здания, что сделать с полученной наградой)</summary>
		Action<string, Action<Game.Auxiliary.RecompenseHelper>> onClaimReward { get; set; }

		void replace(IList<SiteWrapper> data);
	}
}
