using System.Collections.Generic;
using Data.GameObjects;

namespace Game.Gear
{
	/// <summary>
	/// Шаблон предмета снаряжения (снаряжение, камень, книга умений) по уровням (тирам)
	/// </summary>
	public class GearTemplate
	{
		public GOInventoryType type;
		/// <summary>фракция, для которой предмет (сортировка инвентаря, сумки фракций)</summary>
		public GOHeroFaction faction;
		/// <summary>уровень (тир) : данные уровня</summary>
		public Dictionary<string, TierData> tier;
	}
}
