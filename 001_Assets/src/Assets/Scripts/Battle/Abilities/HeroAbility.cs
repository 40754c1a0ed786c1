/*
 * Provides the shared turn flow for battle abilities, with subclasses choosing target count and
 * side and filling in the hook methods. setUp must run first: it stores the caster, the full hero
 * roster, the ability data and the AI and generator references. turn() picks the targets and
 * builds a step, with the caster at index 0 and one defender entry per target after it. It then
 * calls onCastSelf and onTurn for each target, and finally correctTurnStep. turnContinued() reuses
 * the targets from the last turn(), so it must come after it, and every hero Id in a step is that
 * hero's index in the roster list.
 */
using System.Collections.Generic;
using System;
using Data.Battle;
using Data.GameObjects;

namespace Game.Battle.Generator
{
    public abstract class HeroAbility : IHeroAbility
    {
        /// <summary>
        /// In turn() only Single takes the one-target branch; Multiple and Self both take every
        /// live hero of the chosen side except the caster.
        /// </summary>
        protected enum AbilityEnemiesCount
        {
            Single,
            Multiple,
            Self
        }

        protected enum AbilitySide
        {
            Allies,
            Enemies
        }

        protected const string LogTag = "HeroAbility";

        protected ILog _log;
        protected RandomWithChance _rand;
        protected IBattleGeneratorAI _ai;
        protected IBattleGenerator _battleGenerator;

        protected abstract AbilityEnemiesCount abilityEnemiesCount();
        protected abstract AbilitySide abilitySide();

        protected GOHero _hero;
        protected GOHero[] _enemies;
        /// <summary>
        /// Holds the list passed to setUp, not a copy, so hero Ids written into steps follow that
        /// list's order.
        /// </summary>
        protected List<GOHero> _heroes = new List<GOHero>();

        protected GOHeroAbility _abilityData;

        protected BattleStep _step;
        /// <summary>
        /// Holds the data from the most recent turnContinued call, for subclass hooks to read.
        /// </summary>
        protected object _turnContinueData;

        public HeroAbility(ILog log, RandomWithChance rand)
        {
            _log = log;
            _rand = rand;
        }

        public bool isEffectOnSingleTarget() => abilityEnemiesCount() == AbilityEnemiesCount.Single;

        public bool isEffectOnEnemies() => abilitySide() == AbilitySide.Enemies;

        protected virtual string[] buffNames() => new[] { "default_buff" };

        protected virtual void onCastSelf(GOHero hero, BattleStepHero attacker) { }
        protected virtual void onTurn(GOHero enemy, BattleStepHero defender) { }
        protected virtual void onContinueTurn(float qteResult, GOHero enemy, BattleStepHero defender) { }
        protected virtual void onBeforeBattle() { }

        public virtual BattleStep turnCorrectBeforeDamage(BattleStep step, HeroRole heroRole) => step;
        public virtual BattleStep turnContinueCorrectBeforeDamage(BattleStep step, HeroRole heroRole) => step;
        public virtual BattleStep turnCorrectAfterDamage(BattleStep step, HeroRole heroRole) => step;
        public virtual BattleStep turnContinueCorrectAfterDamage(BattleStep step, HeroRole heroRole) => step;

        protected virtual BattleStep correctTurnStep(BattleStep step) => step;
        protected virtual BattleStep correctTurnContinueStep(BattleStep step) => step;

        public void setUp(GOHero hero, List<GOHero> allHeroes, GOHeroAbility abilityData, IBattleGeneratorAI ai, IBattleGenerator battleGenerator)
        {
            _hero = hero;
            _heroes = allHeroes;
            _abilityData = abilityData;
            _ai = ai;
            _battleGenerator = battleGenerator;
        }

        public BattleStep turn()
        {
            List<GOHero> heroes = new List<GOHero>();
            // Allies keeps the caster's side and Enemies flips it; for example, a Player caster
            // with an Enemies ability targets HeroSide.Enemy.
            HeroSide side = getSide(abilitySide(), _hero.Side);
            if (abilityEnemiesCount() == AbilityEnemiesCount.Single)
            {
                GOHero anotherHero = _hero.HeroBuffs.Provoker;
                // A provoker forces the target unless the ability is Active, and Active abilities
                // always pick through getEnemy.
                if (anotherHero == null || _abilityData.AbilityType == AbilityType.Active)
                    anotherHero = getEnemy(side);
                heroes.Add(anotherHero);
            }
            else
            {
                heroes = getHeroes(receiveHeroes(side));
                // Removes the caster so an ally-side group ability does not include its user; on
                // the opposite side nothing matches and the list is unchanged.
                heroes.Remove(_hero);
            }
            _enemies = heroes.ToArray();
            _step = templateStep();
            onCastSelf(_hero, _step.Heroes[0]);
            // templateStep adds the defender entries in _enemies order, so the i-th filtered entry
            // belongs to _enemies[i].
            BattleStepHero[] attackers = Array.FindAll(_step.Heroes, hero => hero.Role == HeroRole.Defender);
            for (int i = 0; i < _enemies.Length; ++i)
                onTurn(_enemies[i], attackers[i]);
            // Subclasses may return a different step here after all hooks have run.
            _step = correctTurnStep(_step);
            return _step;
        }

        protected virtual GOHero getEnemy(HeroSide side) => getRandomHero(receiveHeroes(side));

        public BattleStep turnContinued(float qteResult, object data = null)
        {
            _turnContinueData = data;
            // Starts from a fresh template, so flags set on the previous step are not carried
            // over.
            _step = templateStep();
            BattleStepHero[] attackers = Array.FindAll(_step.Heroes, hero => hero.Role == HeroRole.Defender);
            // Uses _enemies as stored by the last turn(), without choosing targets again.
            for (int i = 0; i < _enemies.Length; ++i)
                onContinueTurn(qteResult, _enemies[i], attackers[i]);
            _step = correctTurnContinueStep(_step);
            return _step;
        }

        public void beforeBattle() => onBeforeBattle();

        protected void addBuff(GOHero hero, BattleStepHero stepHero, GOHeroBuff newBuff)
        {
            // A null stepHero still applies the buff to the hero; it only skips marking the step.
            if(stepHero != null)
            {
                stepHero.AddBuff = true;
                stepHero.IsPositiveBuff = (newBuff.BuffType == BuffType.Positive);
            }
            hero.HeroBuffs.addBuff(newBuff);
        }

        protected virtual BattleStep templateStep()
        {
            // One slot for the caster plus one per target; for example, three targets give four
            // entries, with the attacker at index 0.
            BattleStepHero[] heroes = new BattleStepHero[_enemies.Length + 1];
            heroes[0] = new BattleStepHero { Id = _heroes.IndexOf(_hero), Role = HeroRole.Attacker, Side = _hero.Side};
            for (int i = 0; i < _enemies.Length; ++i)
                heroes[i + 1] = new BattleStepHero { Id = _heroes.IndexOf(_enemies[i]), Role = HeroRole.Defender, Side = _enemies[i].Side };
            // Reads the AbilityAttribute from the concrete subclass (inherited lookup);
            // SpecialName stays empty when none is present.
            AbilityAttribute[] att = GetType().GetCustomAttributes(typeof(AbilityAttribute), true) as AbilityAttribute[];
            string specialName = string.Empty;
            if (att.Length > 0) specialName = att[0].AbilityName;
            return new BattleStep() { Heroes = heroes, SpecialName = specialName };
        }

        /// <summary>
        /// The buff lasts _abilityData.duration rounds and takes the first name from buffNames(),
        /// which is "default_buff" unless overridden.
        /// </summary>
        protected GOHeroBuff createDefaultBuff(BuffType buffType, bool showInInterface) =>
            new GOHeroBuff { Rounds = _abilityData.duration, BuffType = buffType, BuffAbilityType = _abilityData.AbilityType, BuffName = buffNames()[0], Buffer = _hero, ShowInInterface = showInInterface };

        List<GOHero> getHeroes(Predicate<GOHero> predicate)
        {
            List<GOHero> heroes = _heroes.FindAll(predicate);
            return heroes;
        }

        protected int getHeroId(GOHero hero) => _heroes.IndexOf(hero);

        GOHero getRandomHero(Predicate<GOHero> predicate)
        {
            List<GOHero> heroes = getHeroes(predicate);
            return heroes[_rand.Next(heroes.Count)];
        }
        HeroSide getSide(AbilitySide abilSide, HeroSide heroSide) => abilSide == AbilitySide.Allies ? heroSide : getOppositeSide(heroSide);

        protected HeroSide getOppositeSide(HeroSide side) => side == HeroSide.Player ? HeroSide.Enemy : HeroSide.Player;

        /// <summary>
        /// With onlyLive true, the default, dead heroes are excluded; passing false matches every
        /// hero on the side, alive or not.
        /// </summary>
        Predicate<GOHero> receiveHeroes(HeroSide side, bool onlyLive = true) => hero => hero.Side == side && (hero.IsLive || !onlyLive);
    }
}
