using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Пассивно: в начале боя (каждой волны) стороне героя + add_rage ярости.
    /// </summary>
    [Ability(AbilityName.InitialRage)]
    public class InitRageAbility : HeroAbility
    {
        public InitRageAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Self;

        protected override AbilitySide abilitySide() => AbilitySide.Allies;

        protected override void onBeforeBattle() => _battleGenerator.addRageToSide(_hero.Side, _abilityData.add_rage);
    }
}
