using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Пассивное умение: перед боем вешает на героя постоянный пассивный бафф из данных умения.
    /// </summary>
    public abstract class PassiveBuffAbility : HeroAbility
    {
        public PassiveBuffAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Self;

        protected override AbilitySide abilitySide() => AbilitySide.Allies;

        protected override string[] buffNames() => new[] { _abilityData.AbilityName };

        /// <summary>Эффект баффа из данных умения</summary>
        protected abstract void setEffect(GOHeroBuff buff);

        protected override void onBeforeBattle()
        {
            GOHeroBuff buff = createDefaultBuff(BuffType.Passive, false);
            buff.IsInfinite = true;
            buff.IsActive = true;
            setEffect(buff);
            addBuff(_hero, null, buff);
        }
    }
}
