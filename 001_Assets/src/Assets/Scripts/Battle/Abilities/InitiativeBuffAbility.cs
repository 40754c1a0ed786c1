/*
 * An aura aimed at allies. It copies initiative_mod into the buff's InitiativeMod field for the
 * aura base to apply.
 */
using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Союзникам + initiative_mod к инициативе.
    /// </summary>
    [Ability(AbilityName.InitiativeBuff)]
    public class InitiativeBuffAbility : AuraAbility
    {
        public InitiativeBuffAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilitySide abilitySide() => AbilitySide.Allies;

        protected override void setEffect(GOHeroBuff buff) => buff.InitiativeMod = _abilityData.initiative_mod;
    }
}
