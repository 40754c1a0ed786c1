/*
 * Orders heroes by Level, then EnhanceLevel; the result is positive when hero1 ranks higher.
 */
namespace Data.GameObjects
{
	public static class GOHeroExtension
	{
		public static int compareIsBetter(this GOHero hero1, GOHero hero2)
		{
			var result = hero1.Level.CompareTo(hero2.Level);
			if (result != 0)
			{
				return result;
			}

			var result1 = hero1.EnhanceLevel.CompareTo(hero2.EnhanceLevel);
			return result1;
		}
	}
}
