using System.Collections.Generic;
using Data.GameObjects;

namespace Game.Gear
{
	/// <summary>
	/// Снаряжение героя по уровням снаряжения: ячейки предметов и бонусы уровня
	/// </summary>
	public class HeroGearTemplate
	{
		public class Tier
		{
			public List<GearData> slots = new List<GearData>();
			public List<ItemAttribute> attributes = new List<ItemAttribute>();
		}

		/// <summary>уровень снаряжения : данные уровня</summary>
		public Dictionary<string, Tier> tier;
	}
}
