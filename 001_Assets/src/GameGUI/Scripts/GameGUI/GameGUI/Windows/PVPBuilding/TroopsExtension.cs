using System.Collections.Generic;

using Data.GameObjects;

using Game;

namespace GameGUI.Windows.PVPBuilding
{
	public static class TroopsExtension
	{
		/// <summary>
		/// Отряд здания (герои с уровнями и снаряжением) - герои для показа, собранные фабрикой героев
		/// </summary>
		public static List<GOHero> toGOHeroes(this List<GOMissionHero> troops)
		{
			var heroFactory = TheGame.ioc.getClass<IGOHeroFactory>(false);
			var result = new List<GOHero>(troops.Count);
			foreach (var troop in troops)
				result.Add(heroFactory.getHero(troop.id, troop));
			return result;
		}
	}
}
