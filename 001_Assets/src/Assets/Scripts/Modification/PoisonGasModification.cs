/*
 * Gives every hero a hidden, infinite, passive buff flagged PoisonedPassive and carrying
 * poison_dmg as PoisonDamage. HeroBuffs.PoisonedPassive then turns true and the buff adds to
 * HeroBuffs.PoisonDamage. Unlike fog and rain, this code does not set RemoveOnBufferDeath.
 */
using Data.GameObjects;

namespace Game.Battle.Modification
{
    [ModificationAttribute("poison_gas")]
    public class PoisonGasModification : Modification
    {
        public PoisonGasModification(ILog log) : base(log) { }
        
        public override void beforeBattle()
        {
            base.beforeBattle();
            for (int i = 0; i < _heroes.Count; i++)
            {
                GOHeroBuff buff = new GOHeroBuff();
                buff.IsInfinite = true;
                buff.BuffType = BuffType.Modifier;
                buff.BuffAbilityType = AbilityType.Passive;
                buff.BuffName = "poison_gas";
                buff.ShowInInterface = false;
                buff.PoisonedPassive = true;
                buff.PoisonDamage = _modificationData.poison_dmg;
                buff.IsActive = true;
                _heroes[i].HeroBuffs.addBuff(buff);
            }
        }
    }
}
