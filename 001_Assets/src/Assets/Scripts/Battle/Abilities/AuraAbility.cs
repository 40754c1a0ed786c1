using Data.Battle;
using Data.GameObjects;

namespace Game.Battle.Generator
{
    /// <summary>
    /// Умение ярости, накладывающее бафф на всех живых союзников (с собой) или дебафф на всех живых врагов на duration раундов.
    /// Бафф снимается и со смертью наложившего.
    /// </summary>
    public abstract class AuraAbility : HeroAbility
    {
        public AuraAbility(ILog log, RandomWithChance rand) : base(log, rand) { }

        protected override AbilityEnemiesCount abilityEnemiesCount() => AbilityEnemiesCount.Multiple;

        protected override string[] buffNames() => new[] { _abilityData.AbilityName };

        /// <summary>Эффект баффа из данных умения</summary>
        protected abstract void setEffect(GOHeroBuff buff);

        protected override void onCastSelf(GOHero hero, BattleStepHero attacker)
        {
            if (!isEffectOnEnemies())
                addAuraBuff(hero, attacker);
        }

        protected override void onTurn(GOHero enemy, BattleStepHero defender) => addAuraBuff(enemy, defender);

        void addAuraBuff(GOHero hero, BattleStepHero stepHero)
        {
            GOHeroBuff buff = createDefaultBuff(isEffectOnEnemies() ? BuffType.Negative : BuffType.Positive, true);
            buff.RemoveOnBufferDeath = true;
            setEffect(buff);
            addBuff(hero, stepHero, buff);
        }

        protected override BattleStep correctTurnStep(BattleStep step)
        {
            step.ActionType = _hero.Side == HeroSide.Player ? SequenceType.Special : SequenceType.SpecialDefend;
            return step;
        }

        protected override BattleStep correctTurnContinueStep(BattleStep step) => correctTurnStep(step);
    }
}
