/*
 * Serializable record holding a hero's name, level and enhance flag.
 */
using System;

namespace Game.Battle
{
	[Serializable]
	public class BattleHero
	{
		public string heroName;
		public int heroLvl;
		public bool enhance;
	}
}
