using System.Collections.Generic;
using Game.Auxiliary;
using Game.Requirements;

namespace Game.PvP.Building
{
	/// <summary>
	/// Шаблон PvP-здания (pvp_buildings.json)
	/// </summary>
	public class PvPBuildingTemplate
	{
		/// <summary>Регион, в котором стоит здание</summary>
		public string region;
		/// <summary>Здание, которое заменяет это (следующее по улучшению)</summary>
		public string inheritor;
		/// <summary>
		/// Conditions from Game.Requirements for this building; filled from pvp_buildings.json like
		/// the other fields.
		/// </summary>
		public List<Requirement> requirements;
		/// <summary>Арена боя за здание</summary>
		public string battle_arena;
		/// <summary>Цена боя за здание</summary>
		public RecompenseHelper battle_price;
		/// <summary>Награда владельцу за период rewards_duration</summary>
		public RecompenseHelper rewards;
		/// <summary>Период начисления награды, секунды</summary>
		public int rewards_duration;
		/// <summary>На сколько секунд сдвигает таймер награды победа в бою за здание</summary>
		public int skip_time;
	}
}
