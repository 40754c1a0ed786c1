/*
 * Plain data for one hero's turn: hero, ability type, interrupt flag, passive cause.
 */
using Data.GameObjects;

namespace Game.Battle.Generator
{
	public class HeroTurnMeta
	{
		public int heroId;
		public AbilityType abilityType;
		public bool cannotBeInterapt = false;
		public GOHeroAbility causePassiveAbility;
	}
}
