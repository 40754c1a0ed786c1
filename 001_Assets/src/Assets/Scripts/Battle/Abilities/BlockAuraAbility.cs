using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Аура уклонения: союзникам + block_chance к шансу уклониться от удара.
    /// </summary>
    [Ability(AbilityName.DodgeAura)]
    public class BlockAuraAbility : AuraAbility
    {
        public BlockAuraAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilitySide abilitySide() => AbilitySide.Allies;

        protected override void setEffect(GOHeroBuff buff) => buff.BlockChance = _abilityData.block_chance;
    }
}
