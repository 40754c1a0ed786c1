/*
 * Gives every hero on both sides a hidden, infinite, passive buff whose RangeDamageCoef is
 * range_attack_mod, and asks to be shown on damage. With IsInfinite true and RemoveOnBufferDeath
 * false, removeInvalidBuffs keeps the buff for the whole battle, and checkBuffs does not count it
 * down on the attacker side.
 */
using Data.GameObjects;

namespace Game.Battle.Modification
{
    [ModificationAttribute("rain")]
    public class RainModification : Modification
    {
        public RainModification(ILog log) : base(log) { }

        public override bool isShowOnDamage => true;
        
        public override void beforeBattle()
        {
            base.beforeBattle();
            for (int i = 0; i < _heroes.Count; i++)
            {
                GOHeroBuff buff = new GOHeroBuff();
                buff.IsInfinite = true;
                buff.BuffType = BuffType.Modifier;
                buff.BuffAbilityType = AbilityType.Passive;
                buff.BuffName = "rain";
                buff.ShowInInterface = false;
                buff.RangeDamageCoef = _modificationData.range_attack_mod;
                buff.RemoveOnBufferDeath = false;
                buff.IsActive = true;
                _heroes[i].HeroBuffs.addBuff(buff);
            }
        }
    }
}
