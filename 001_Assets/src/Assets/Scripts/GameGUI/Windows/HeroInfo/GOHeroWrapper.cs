/*
 * Applies buffs to a hero's base stats: damage and max health scale by one plus the buff, crit
 * chance adds it; e.g. 100 damage with 0.2 gives 120.
 */
using Core;
using Data.GameObjects;

namespace GameGUI.Windows.HeroInfo
{
    public class GOHeroWrapper
    {
        public readonly float BaseDamage;
        public readonly float BaseMaxHealth;
        public readonly float BaseCritChance;

        public GOHeroWrapper(GOHero goHero, float damageBuff, float healthBuff, float critChanceBuff)
        {
            BaseDamage = goHero.BaseDamage * (1 + damageBuff);
            BaseMaxHealth = goHero.BaseMaxHealth * (1 + healthBuff);
            BaseCritChance = goHero.BaseCritChance + critChanceBuff;
        }
    }
}
