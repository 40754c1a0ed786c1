using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Пассивно: постоянный шанс крита crit_chance_static по героям фракции target_faction.
    /// </summary>
    [Ability(AbilityName.CritConstant)]
    public class FactionCritAbility : PassiveBuffAbility
    {
        public FactionCritAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override void setEffect(GOHeroBuff buff)
        {
            buff.CritChanceStatic = _abilityData.crit_chance_static;
            buff.TargetFaction = _abilityData.target_faction;
        }
    }
}
