using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Пассивно: + damage_coef к урону по героям фракции target_faction (урон "ненависти").
    /// </summary>
    [Ability(AbilityName.FactionDamageBonus)]
    public class FactionDamageBonusAbility : PassiveBuffAbility
    {
        public FactionDamageBonusAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override void setEffect(GOHeroBuff buff)
        {
            buff.BuffAbilityType = AbilityType.Faction;
            buff.DamageCoef = _abilityData.damage_coef;
            buff.TargetFaction = _abilityData.target_faction;
        }
    }
}
