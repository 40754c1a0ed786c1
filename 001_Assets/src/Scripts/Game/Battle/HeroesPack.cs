/*
 * Plain holder for an array of GOHero objects.
 */
using Data.GameObjects;

namespace Game.Battle
{
	public class HeroesPack
	{
		public GOHero[] heroes;
	}
}
