using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Пассивно: множитель критического урона crit_damage (вместо базового).
    /// </summary>
    [Ability(AbilityName.BonusCritDamage)]
    public class BonusCritDamageAbility : PassiveBuffAbility
    {
        public BonusCritDamageAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override void setEffect(GOHeroBuff buff) => buff.CritDamage = _abilityData.crit_damage;
    }
}
