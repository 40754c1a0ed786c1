using Data.Battle;
using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Берсерк (ярость): сразу бьёт врага с damage_coef (attack_success) и на duration раундов усиливает свой урон (damage_coef - 1).
    /// </summary>
    [Ability(AbilityName.Berserk)]
    public class BerserkAbility : StrikeAbility
    {
        public BerserkAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Single;

        protected override SequenceType actionType(bool isPlayer, bool isDodge) => isPlayer ? SequenceType.Special : SequenceType.SpecialDefend;

        protected override float qteCoef(float qteResult) => qteResult > 0 ? _abilityData.attack_success : _abilityData.attack_fail;

        protected override void onCastSelf(GOHero hero, BattleStepHero attacker)
        {
            base.onCastSelf(hero, attacker);
            GOHeroBuff buff = createDefaultBuff(BuffType.Positive, true);
            buff.DamageCoef = _abilityData.damage_coef - 1;
            addBuff(hero, attacker, buff);
        }

        // удар ярости без уклонения и без QTE: урон сразу в шаге хода
        protected override void onTurn(GOHero enemy, BattleStepHero defender)
        {
            defender.Damage = strike(enemy, qteCoef(1));
            _step.IsCrit |= defender.Damage.isCrit;
        }

        protected override void onContinueTurn(float qteResult, GOHero enemy, BattleStepHero defender) { }
    }
}
