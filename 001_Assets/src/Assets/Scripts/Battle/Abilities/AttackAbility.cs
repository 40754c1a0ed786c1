/*
 * Single-target basic attack. It picks hit, defend or dodge animations by side and turns a gesture
 * QTE result into a damage coefficient.
 */
using UnityEngine;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Обычная атака по одному врагу: урон зависит от качества жеста (слабый - attack_fail, обычный/хороший - диапазоны коэффициентов, отличный - perfect_coef).
    /// </summary>
    [Ability("attack")]
    public class AttackAbility : StrikeAbility
    {
        public AttackAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Single;

        protected override SequenceType actionType(bool isPlayer, bool isDodge) =>
            isDodge ? (isPlayer ? SequenceType.Dodge : SequenceType.DodgeDefend) : (isPlayer ? SequenceType.Hit : SequenceType.Defend);

        protected override float qteCoef(float qteResult)
        {
            // Below WeakResult the result is attack_fail, not scaled by attack_success.
            if (qteResult < WeakResult)
                return _abilityData.attack_fail;
            // Between Weak and Normal, and between Normal and Good, the coefficient is
            // interpolated linearly within that band's low and high values; at Good or above it is
            // perfect_coef. For example, halfway between Weak and Normal gives the mean of
            // normal_coef_low and normal_coef_high.
            float coef = qteResult < NormalResult ? Mathf.Lerp(_abilityData.normal_coef_low, _abilityData.normal_coef_high, (qteResult - WeakResult) / (NormalResult - WeakResult))
                : qteResult < GoodResult ? Mathf.Lerp(_abilityData.good_coef_low, _abilityData.good_coef_high, (qteResult - NormalResult) / (GoodResult - NormalResult))
                : _abilityData.perfect_coef;
            // Every non-fail coefficient is multiplied by attack_success.
            return coef * _abilityData.attack_success;
        }
    }
}
