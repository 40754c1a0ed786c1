/*
 * Plain holder of coefficient lists for damage, crits, vampirism, extra rage and self damage. No
 * list has an initializer, so each stays null until assigned.
 */
using System.Collections.Generic;

namespace Data.Battle
{
    public class BattleTactic
    {
        public List<float> DamageCoef;  
        public List<float> CritChanceCoef;
        public List<float> CritChanceMod;
        public List<float> CritDamageCoef;
        public List<float> VampireCoef;
        public List<float> AdditionalRageCoef;
        public List<float> SelfDamagePercent;
    }
}
