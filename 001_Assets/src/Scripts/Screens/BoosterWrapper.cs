using System.Collections.Generic;
using Game.Avatar;
using Server.Auxiliary;

namespace GameGUI.Screens
{
	/// <summary>
	/// Открываемый сундук: какой, открыт ли, что выпало (handle) и какие герои получили опыт
	/// </summary>
	public class BoosterWrapper
	{
		public string boosterId;
		/// <summary>Сундук-источник (для сундуков из наград)</summary>
		public string chestId;
		/// <summary>Сундук, который показывается вместо этого</summary>
		public string imitateBoosterId;
		public bool isOpened;
		/// <summary>Награда из сундука, ещё не начисленная на экран</summary>
		public RecompenseHandle handle;
		public List<BoosterHero> heroes = new List<BoosterHero>();
		/// <summary>Выпавший аватар (null - нет)</summary>
		public AvatarTemplate avatar_template;
	}
}
