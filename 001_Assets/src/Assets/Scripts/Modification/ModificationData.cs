/*
 * Tuning values: ambush reads initiative_mod, fog dodge_mod, poison gas poison_dmg, rain
 * range_attack_mod.
 */
namespace Game.Battle.Modification
{
    public class ModificationData
    {
        public int initiative_mod;
        public Data.GameObjects.HeroSide side;
        public int poison_dmg;
        public float dodge_mod;
        public float range_attack_mod;
    }
}
