/*
 * This is a single-target strike. Its QTE coefficient depends only on the sign of the QTE result,
 * and the strike base multiplies that coefficient by damage_coef.
 */
namespace Game.Battle.Generator
{
    /// <summary>
    /// Свободная атака (после убийства): QTE выигран - attack_success, проигран - attack_fail.
    /// </summary>
    [Ability("free_attack")]
    public class FreeAttackAbility : StrikeAbility
    {
        public FreeAttackAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Single;

        /// <summary>
        /// The dodge variant is used only when every target dodged. The player flag then picks
        /// between the attack and defend sequence types.
        /// </summary>
        protected override SequenceType actionType(bool isPlayer, bool isDodge) =>
            isDodge ? (isPlayer ? SequenceType.Dodge : SequenceType.DodgeDefend) : (isPlayer ? SequenceType.FreeAttack : SequenceType.FreeDefend);

        /// <summary>
        /// A QTE result of exactly 0 is not positive, so it counts as a failure and gives
        /// attack_fail.
        /// </summary>
        protected override float qteCoef(float qteResult) => qteResult > 0 ? _abilityData.attack_success : _abilityData.attack_fail;
    }
}
