/*
 * A crit aura aimed at allied heroes. It writes the ability's crit_chance_mod into the
 * CritChanceMod field of the buff that the aura base hands to setEffect.
 */
using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Аура крита: союзникам + crit_chance_mod к шансу крита.
    /// </summary>
    [Ability(AbilityName.CritAura)]
    public class CritAuraAbility : AuraAbility
    {
        public CritAuraAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilitySide abilitySide() => AbilitySide.Allies;

        protected override void setEffect(GOHeroBuff buff) => buff.CritChanceMod = _abilityData.crit_chance_mod;
    }
}
