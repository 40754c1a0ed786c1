/*
 * An aura aimed at enemies. It copies initiative_mod into InitiativeMod unchanged, so initiative
 * only drops if the data holds a negative value.
 */
using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Врагам initiative_mod (отрицательный) к инициативе.
    /// </summary>
    [Ability(AbilityName.InitiativeDebuff)]
    public class InitiativeDebuffAbility : AuraAbility
    {
        public InitiativeDebuffAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilitySide abilitySide() => AbilitySide.Enemies;

        protected override void setEffect(GOHeroBuff buff) => buff.InitiativeMod = _abilityData.initiative_mod;
    }
}
