/*
 * Records one hero's outcome within a single battle step: who it is (id, role, side), healing
 * received, death, buff flags, and damage as a Damage object plus a per-key float breakdown.
 */
using System.Collections.Generic;
using Data.GameObjects;

namespace Data.Battle
{
    public class BattleStepHero
    {
        public int Id;
        public HeroRole Role;
        public HeroSide Side;
        public float Heal = 0;
        public bool IsDead = false;
        public bool AddBuff;
        public bool IsPositiveBuff;
        public Damage Damage = new Damage();
        public Dictionary<string, float> DetailedDamage = new Dictionary<string, float>();

        public BattleStepHero() { }

        /// <summary>
        /// The log parameter is not read. Damage and DetailedDamage keep their fresh defaults.
        /// </summary>
        public BattleStepHero(ILog log, int id, HeroRole role, HeroSide side)
        {
            Id = id;
            Role = role;
            Side = side;
        }
    }
}
