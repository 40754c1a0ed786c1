namespace Game.Battle.Generator
{
    /// <summary>
    /// Свободная атака по всем живым врагам.
    /// </summary>
    [Ability(Data.GameObjects.AbilityName.FreeAttackAOE)]
    public class AoeFreeAttackAbility : FreeAttackAbility
    {
        public AoeFreeAttackAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Multiple;
    }
}
