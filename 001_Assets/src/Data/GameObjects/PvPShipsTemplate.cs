using System.Collections.Generic;
using Game.Auxiliary;
using Game.Requirements;

namespace Game.Ship
{
	/// <summary>
	/// Шаблон PvP-корабля (pvp_ships.json)
	/// </summary>
	public class PvPShipsTemplate
	{
		public string ident;
		/// <summary>Тип корабля на карте</summary>
		public string ship_type;
		/// <summary>Награда за победу над кораблём</summary>
		public RecompenseHelper battle_rewards;
		/// <summary>Цена боя с кораблём</summary>
		public RecompenseHelper battle_price;
		/// <summary>Сколько секунд корабль стоит на карте</summary>
		public long duration;
		public List<Requirement> requirements;
	}
}
