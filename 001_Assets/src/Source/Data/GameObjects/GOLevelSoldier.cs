/*
 * One troop entry of a level, used in GOLevelObject.troop: a hero id, level, enhancement, gear
 * level and three item lists.
 */
using System.Collections.Generic;

namespace Data.GameObjects
{
	public class GOLevelSoldier
	{
		public string id;

		public int level;

		public int enhancement;

		public int gear_level;

		public List<GearData> gear;

		public List<GearData> gems;

		public List<GearData> skillboks;

		public GOLevelSoldier()
		{
		}

		/// <summary>
		/// Optional arguments default to 0 and null, so GOLevelSoldier("x", 5) leaves all three
		/// item lists null. Lists passed in are stored by reference, not copied.
		/// </summary>
		public GOLevelSoldier(string id, int level, int enhancement = 0 ,int gear_level = 0, List<GearData> gear = null, List<GearData> gems = null, List<GearData> skillboks = null)
		{
			this.id = id;
			this.level = level;
			this.enhancement = enhancement;
			this.gear_level = gear_level;
			this.gear = gear;
			this.gems = gems;
			this.skillboks = skillboks;
		}
	}
}
