/*
 * Gives every hero on both sides a hidden, infinite, passive buff whose BlockChance is dodge_mod,
 * and asks to be shown on dodges. Because the buff is infinite and RemoveOnBufferDeath is false,
 * removeInvalidBuffs keeps it, and getSumBlockChance adds it unless the hero is stunned.
 */
using Data.GameObjects;

namespace Game.Battle.Modification
{
    [ModificationAttribute("fog")]
    public class FogModification : Modification
    {
        public FogModification(ILog log) : base(log) { }

        public override bool isShowOnDodge => true;

        public override void beforeBattle()
        {
            base.beforeBattle();
            for (int i = 0; i < _heroes.Count; i++)
            {
                GOHeroBuff buff = new GOHeroBuff();
                buff.IsInfinite = true;
                buff.BuffType = BuffType.Modifier;
                buff.BuffAbilityType = AbilityType.Passive;
                buff.BuffName = "fog";
                buff.ShowInInterface = false;
                buff.BlockChance = _modificationData.dodge_mod;
                buff.RemoveOnBufferDeath = false;
                buff.IsActive = true;
                _heroes[i].HeroBuffs.addBuff(buff);
            }
        }
    }
}
