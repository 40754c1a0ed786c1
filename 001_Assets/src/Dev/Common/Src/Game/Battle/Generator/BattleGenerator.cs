/*
 * Produces the sequence of battle steps for a fight between player and enemy heroes, keeping a
 * turn queue of HeroTurnMeta entries whose heroId is an index into _heroes. Callers set it up with
 * init, addHero, prepareNewBattleSegment and initialSortHeroes. Each turn then runs getNextStep,
 * then getStepResult with an outcome between 0 and 1 when the step is not special, then turnEnd,
 * which rotates the queue and updates buffs. Every step is built by an ability object from
 * HeroAbilityFactory, reshaped by all heroes' passive abilities before and after damage, applied
 * to hero health, scored for rage and recorded in _resultSteps. Battle-end modifications can stop
 * the fight and decide the win, and full rage queues extra Active turns.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game.Battle.Modification;
using Data.Battle;
using UnityEngine;

namespace Game.Battle.Generator {
    /// <summary>
    /// Генерирует шаги боя - самостоятельно или используя поступающие извне значения.
    /// </summary>
    public class BattleGenerator : IBattleGenerator {

        /// <summary>
        /// Raised with the hero id and true when activateHeroAbility queues an Active turn, and
        /// with false when insertHeroTurn adds a Passive turn.
        /// </summary>
        public event Action<int, bool> onCreateSpecialTurn;

        /// <summary>
        /// Raised only by playerRageChanged for changes that must be shown at once; its arguments
        /// are true, the new rage value and the rage description.
        /// </summary>
        public event Action<bool, float, string> onRageChanged;

        /// <summary>
        /// Raised in turnStart and again at the end of turnEnd, so listeners can redraw the queue
        /// from getTurnOrder.
        /// </summary>
        public event Action onHeroesOrderChange;

        /// <summary>
        /// Raised only when calculateTurnsCount increments _heroesTurnsCount.
        /// </summary>
        public event Action onHeroesTurnsCountChanged;

        /// <summary>
        /// In auto battle this fires in getNextStep after the step's damage is applied. In manual
        /// battle it fires at the start of getStepResult, before the continuation is computed.
        /// </summary>
        public event Action<BattleStep> onPreAttack;

        /// <summary>
        /// Fires in getStepResult with the continued step, before its damage is applied to heroes.
        /// </summary>
        public event Action<BattleStep> onPostAttack;

        /// <summary>
        /// Fires with the hero id and the passive poison damage that turn() already subtracted, and
        /// only when the hero survives it.
        /// </summary>
        public event Action<int, Damage> onAdditionalDamage;
        public event Action<string, string> onExtraCounter;


        private const string LogTag = "BattleGenerator";

        /// <summary>
        /// Number of extra re-sort passes in sortHeroes; each pass draws new random keys for heroes
        /// with equal initiative.
        /// </summary>
        private const int SortCount = 4;

        /// <summary>
        /// Both sides' heroes. A hero's position here is its id in steps, in turn metas and in
        /// calls to _battleModel.getHero, so the list must keep its order during a battle.
        /// </summary>
        private List<GOHero> _heroes = new List<GOHero>();

        /// <summary>
        /// Turn queue. Index 0 is the turn being played: turnStart reads it and turnEnd removes or
        /// keeps it. Entries can be Attack, FreeAttack, Active or Passive.
        /// </summary>
        private List<HeroTurnMeta> _heroesOrder = new List<HeroTurnMeta>();
        /// <summary>
        /// Starts at 1 in init and grows in calculateTurnsCount each time the next queued entry is
        /// a regular Attack.
        /// </summary>
        private int _heroesTurnsCount;

        private ILog _log;

        private IBattleGeneratorAI _ai;

        private IBattleModel _battleModel;

        //ability
        private IHeroAbility _currentAbility;
        /// <summary>
        /// Creates a new IHeroAbility object for an ability name on every request. Its random
        /// source is seeded from the current millisecond and is separate from _rnd.
        /// </summary>
        private HeroAbilityFactory _abilityFactory;

        //modifications
        private ModificationFactory _modificationsFactory;

        /// <summary>
        /// Supplied by init; it rolls passive free-attack chances in turnEnd and the tie-breaking
        /// keys in sortHeroes.
        /// </summary>
        private RandomWithChance _rnd;
        /// <summary>
        /// Both the modification data and its instance stay null when init gets an empty
        /// modification name.
        /// </summary>
        private ModificationData _modificationData;
        private IModification _modification;

        /// <summary>
        /// Refreshed in turnStart as _heroes[_currentTurnData.heroId].
        /// </summary>
        private GOHero _currentHero;

        /// <summary>
        /// Head of _heroesOrder at the start of the current turn.
        /// </summary>
        private HeroTurnMeta _currentTurnData;

        /// <summary>
        /// The step being built or last returned. Rage handlers flag it, and turnEnd and checkBuffs
        /// read it after the turn.
        /// </summary>
        private BattleStep _currentStep = new BattleStep();

        /// <summary>
        /// fatality step if isFataliy
        /// </summary>
        private BattleStep _fatalityStep;

        /// <summary>
        /// Every step returned by getNextStep and getStepResult. Only the last entry is read, by
        /// checkNonPoisonStep.
        /// </summary>
        private List<BattleStep> _resultSteps = new List<BattleStep>();

        /// <summary>
        /// Id of the hero whose poison tick was just played for the queued turn, or -1. It keeps
        /// that same queued turn from ticking poison a second time.
        /// </summary>
        private int _prevPoisonedHero = -1;

        //rage
        private BattleGeneratorRage _playerRage;
        /// <summary>
        /// Created anew in each prepareNewBattleSegment, while _playerRage is created once in init
        /// and carries over.
        /// </summary>
        private BattleGeneratorRage _enemyRage;

        private IBattleParameters _battleParams;

        /// <summary>
        /// Queried in list order; the first non-null answer decides both the battle end and the
        /// win.
        /// </summary>
        private List<IBattleEndModification> _battleEndModifications;

        /// <summary>
        /// True until the first prepareNewBattleSegment finishes, which limits passive-ability
        /// removal for player heroes to that first segment.
        /// </summary>
        private bool _isFirstBattleSegment = true;
        /// <summary>
        /// Set through setFatality; while it is false no fatality is ever produced.
        /// </summary>
        private bool _isUseFatality = false;
        private bool _isUseRage = false;
        private bool _isUsePassiveAbilities;

        /// <summary>
        /// Incremented in turnStart, reset per segment and passed into the rage calculation.
        /// </summary>
        private int _turnId;

        public BattleGenerator(ILog log, IBattleGeneratorAI ai) {
            _log = log;
            _ai = ai;
            // The ability factory gets its own random source, independent of the one later passed
            // to init.
            _abilityFactory = new HeroAbilityFactory(_log, new RandomWithChance(DateTime.Now.Millisecond));
            _modificationsFactory = new ModificationFactory(_log);
            _heroes = new List<GOHero>();
        }

        public float attackProbability { get; private set; }

        public int prevPoisonedHeroId { get { return _prevPoisonedHero; } }

        public IModification modification {
            // When no modification was loaded, each call returns a new Modification instance, so
            // callers never get null.
            get { return _modification ?? new Modification.Modification(_log); }
        }

        /// <summary>
        /// dmg, dmg_taken and heal are running totals kept by applyDamage; prepareNewBattleSegment
        /// does not reset them.
        /// </summary>
        public float dmg { get; private set; }

        public float dmg_taken { get; private set; }

        public float heal { get; private set; }

        public int getTurnId {
            get {
                return _turnId;
            }
        }

        public int heroesTurnsCount { get { return _heroesTurnsCount; } }

        /// <returns>Значение побед для модификаций, содержащих дополнительные условия для завершения боя в ПОБЕДУ/ПОРАЖЕНИЕ</returns>
        private bool? isBattleEndAndWinResult {
            get {
                // Returns the first non-null answer in list order; e.g. with answers null, false,
                // true the battle ends as a loss.
                for(int i=0;i<_battleEndModifications.Count;i++) {
                	bool? isBattleEndAndWinResultModification = _battleEndModifications[i].isBattleEndAndWinResult (_battleModel);
                	if (isBattleEndAndWinResultModification != null)
                		return isBattleEndAndWinResultModification;
                }
                return null;
            }
        }

        /// <returns>(нет/да) - завершить бой, учитывая дополнительные условия</returns>
        private bool isBattleEnd { get { return isBattleEndAndWinResult != null; } }



        public void init(IBattleParameters battleParams, IBattleModel battleModel, List<IBattleEndModification> battleEndModifications, RandomWithChance rnd, 
            bool isUseRage, bool isUsePassiveAbilities, string modificationName) {
            // Must run before prepareNewBattleSegment. It stores the model, the end conditions and
            // the random source, and creates player rage with its change handler.
            _battleModel = battleModel;

            _battleEndModifications     = battleEndModifications;

            _isUseRage = isUseRage;

            _battleParams = battleParams;
            _playerRage = new BattleGeneratorRage(_battleParams);
            _playerRage.onRageChange += playerRageChanged;
            _rnd = rnd;

            _isUsePassiveAbilities = isUsePassiveAbilities;

			// The data comes from the library by name and the instance from the factory by the
			// same name. With an empty name both stay null and no modification is set up later.
			if (!string.IsNullOrEmpty (modificationName)) {
				var lib = IoCUtility.instantiateWithDependencies<ModificationLibrary> (TheGame.ioc);
				lib.update ();
				_modificationData = lib.itemById (modificationName);
				_modification = _modificationsFactory.getModification (modificationName);
			}

            // The AI gets its own random source seeded from the current millisecond, plus the
            // battle parameters and the shared ability factory.
            _ai.init(new RandomWithChance(DateTime.Now.Millisecond), battleParams, _abilityFactory);

            _heroesTurnsCount = 1;
            _log.LogFormat(LogTag, "Turns count: {0}", _heroesTurnsCount);
        }

        public void shutdown () {
            // Needs an earlier prepareNewBattleSegment, since _enemyRage is created there.
            _playerRage.onRageChange -= playerRageChanged;
            _enemyRage.onRageChange -= enemyRageChanged;

            _playerRage = null;
            _enemyRage = null;
        }

        public void addHero(GOHero hero) {
            _heroes.Add(hero);
        }

        public void removeAllHeroes() {
            _heroes.Clear();
        }

        public void prepareNewBattleSegment() {
            // Resets per-segment turn state and must run before initialSortHeroes and the first
            // getNextStep.
            _currentHero = null;
            _currentTurnData = null;

            _heroesOrder.Clear();
            _currentAbility = null;

            _currentStep = null;
            _fatalityStep = null;

            _turnId = 0;
            _prevPoisonedHero = -1;

            // Each segment starts enemy rage from a fresh object, while player rage keeps its
            // value from earlier segments.
            _enemyRage = new BattleGeneratorRage(_battleParams);
            _enemyRage.onRageChange += enemyRageChanged;

            // Player tactic, modifier and passive buffs are cleared before abilities run
            // beforeBattle again below.
            clearPlayerHeroesPassiveBuffs();

            for (int i = 0; i < _heroes.Count; i++) {

                GOHero currentHero = _heroes[i];

                // Dead heroes keep their abilities untouched and get no beforeBattle call.
                if (currentHero.IsLive == false)
                    continue;

                // setUp heroes
                if (_isFirstBattleSegment || currentHero.Side == HeroSide.Enemy) {
                    if (_isUsePassiveAbilities == false) {
                        currentHero.HeroAbilities.RemoveAll(delegate (GOHeroAbility ability) {
                            return ability.AbilityType == AbilityType.Passive;
                        });
                    }
                }

                // Every ability of a live hero, passive or not, gets setUp and then beforeBattle.
                activateAbilities(currentHero);
            }

			if (_modification != null) {
				// The modification receives the full hero list, dead heroes included, and its
				// data, before its beforeBattle call.
				_modification.setUp (_heroes, _modificationData);
				_modification.beforeBattle ();
			}
            _isFirstBattleSegment = false;
        }

        public void initialSortHeroes() {
            // Replaces _heroesOrder with a fresh sorted queue; call it after
            // prepareNewBattleSegment, which empties the queue.
            sortHeroes();
        }

        /// <summary>
        /// Очищает бафы пассивных характеристик и тактики
        /// (для сохранения состояния героя между боями)
        /// </summary>
        private void clearPlayerHeroesPassiveBuffs() {
            for (int i = 0; i < _heroes.Count; i++) {
                if (_heroes[i].Side == HeroSide.Enemy)
                    continue;

                // Walks backwards because removeBuff shrinks the collection being walked.
                for (int j = _heroes[i].HeroBuffs.Count - 1; j >= 0; j--) {
                    GOHeroBuff buff = _heroes[i].HeroBuffs[j];
                    if (buff.BuffType == BuffType.Modifier || buff.BuffType == BuffType.Passive ||
                        buff.BuffType == BuffType.Tactic) {
                        _heroes[i].HeroBuffs.removeBuff(buff);
                    }
                }
            }
        }

        public HeroTurnMeta[] getTurnOrder() {
            // Returns a copy, so callers cannot change the queue through it.
            return _heroesOrder.ToArray();
        }

        /// <summary>
        /// Получить следущий шаг боя
        /// </summary>
        public BattleStep getNextStep() {
            // turnStart takes the head of _heroesOrder, so the queue must not be empty here.
            turnStart();

            // fatality
            if (_fatalityStep != null) {
                // A fatality stored by tryFatality replaces the normal turn for this hero.
                _currentStep = _fatalityStep;
            }
            else {
                _currentStep = turn();
            }
            // Damage lands before the passive corrections below, so turnCorrectAfterDamage sees
            // updated health.
            applyDamage(_currentStep);

            if (_battleModel.isAutoBattle) {
                if (onPreAttack != null)
                    onPreAttack(_currentStep);
            }

            // When a modification ends the battle, its win result is stored and all passive
            // after-damage corrections are skipped.
            if (isBattleEnd) {
                _battleModel.isWin = isBattleEndAndWinResult;
            }

            else {

                //проверяем пассивные умения (после нанесения урона)
                for (int currentHeroIndex = 0; currentHeroIndex < _heroes.Count; currentHeroIndex++) {

                    GOHero currentHero = _heroes[currentHeroIndex];

                    var abilitiesList = currentHero.HeroAbilities.FindAll(
                                                abil => abil.AbilityType == AbilityType.Passive);

                    // The role passed to the passive ability is the hero's role in this step, or
                    // Neutral when the hero takes no part.
                    BattleStepHero turnHero = Array.Find(_currentStep.Heroes,
                                                    stepHero => stepHero.Id == currentHeroIndex);

                    //проверяем пассивные умения (перед следующим ходом)
                    for (int j = 0; j < abilitiesList.Count; j++) {
                        IHeroAbility heroAbility = _abilityFactory.getAbility(abilitiesList[j].AbilityName);
                        if (heroAbility != null) {
                            heroAbility.setUp(currentHero, _heroes, abilitiesList[j], _ai, this);
                            _currentStep = heroAbility.turnCorrectAfterDamage(
                                        _currentStep,
                                        turnHero != null ? turnHero.Role : HeroRole.Neutral);
                        }
                    }
                }
            }

            // Rage is scored on the step after the passive corrections, so their changes count.
            calculateRage(_currentStep);

            _resultSteps.Add(_currentStep);

            //auto rage use
            if (_enemyRage.isMaxRage) {
                autoUseRage(HeroSide.Enemy, HeroSide.Player);
            }
            if (_playerRage.isMaxRage && _battleModel.isAutoBattle) {
                autoUseRage(HeroSide.Player, HeroSide.Enemy);
            }

            // Relabels death steps, e.g. a Poison step in which the hero died becomes PoisonDeath;
            // other action types keep their value.
            if (_currentStep.isDeathType) {
                if (_currentStep.ActionType == SequenceType.Poison)
                    _currentStep.ActionType = SequenceType.PoisonDeath;
                else if (_currentStep.ActionType == SequenceType.PoisonDefend)
                    _currentStep.ActionType = SequenceType.PoisonDefendDeath;
                else if (_currentStep.ActionType == SequenceType.Special)
                    _currentStep.ActionType = SequenceType.SpecialDeath;
                else if (_currentStep.ActionType == SequenceType.SpecialDefend)
                    _currentStep.ActionType = SequenceType.SpecialDefendDeath;
            }

            return _currentStep;
        }

        /// <summary>
        /// The result, an attack outcome between 0 and 1, goes to the current ability's
        /// turnContinued, so getNextStep must have set _currentAbility for this turn.
        /// </summary>
        public BattleStep getStepResult(float result) {
            //this event for showing damage meta data to player
            if (_battleModel.isAutoBattle == false) {
                if (onPreAttack != null)
                    onPreAttack(_currentStep);
            }

            _currentStep = turnContinued(result);

            if (onPostAttack != null)
                onPostAttack(_currentStep);

            // Damage is applied after onPostAttack, so listeners see the step before health
            // changes.
            applyDamage(_currentStep);
            if (isBattleEnd) {
                _battleModel.isWin = isBattleEndAndWinResult;
            }

            else {

                //проверяем пассивные умения (после нанесения урона)
                for (int currentHeroIndex = 0; currentHeroIndex < _heroes.Count; currentHeroIndex++) {

                    GOHero currentHero = _heroes[currentHeroIndex];

                    var abilitiesList = currentHero.HeroAbilities.FindAll(
                                                abil => abil.AbilityType == AbilityType.Passive);

                    BattleStepHero turnHero = Array.Find(_currentStep.Heroes,
                                                    stepHero => stepHero.Id == currentHeroIndex);

                    //проверяем пассивные умения (перед следующим ходом)
                    for (int j = 0; j < abilitiesList.Count; j++) {
                        IHeroAbility heroAbility = _abilityFactory.getAbility(abilitiesList[j].AbilityName);
                        if (heroAbility != null) {
                            heroAbility.setUp(currentHero, _heroes, abilitiesList[j], _ai, this);
                            // Same after-damage passive pass as in getNextStep, but through the
                            // continuation hook.
                            _currentStep = heroAbility.turnContinueCorrectAfterDamage(
                                            _currentStep,
                                            turnHero != null ? turnHero.Role : HeroRole.Neutral);
                        }
                    }
                }
            }

            calculateRage(_currentStep);

            _resultSteps.Add(_currentStep);

            return _currentStep;
        }

        /// <summary>
        /// Получить результат автоматического боя
        /// </summary>
        public bool getBattleResult() {
            // Plays the whole battle without a player by looping getNextStep, getStepResult for
            // non-special steps, and turnEnd until the model reports completion.
            BattleStep step = new BattleStep();
            while (!_battleModel.isBattleComplete) {
                step = getNextStep();

                if (step.isSpecial == false) {
                    // Base success probability p, built from the model's generator
                    // attackProbability and three coefficients from the battle parameters.
                    float probability = _battleModel.battleParameters.parameters.SuccessEVCoef1 * _battleModel.battleGenerator.attackProbability / _battleModel.battleParameters.parameters.SuccessEVCoef2 + _battleModel.battleParameters.parameters.SuccessEVCoef3;
                    // Uniform draw centred on p with width 2*min(p, 1-p); for p = 0.6 the range is
                    // 0.2 to 1.0.
                    float defProbability = UnityEngine.Random.Range(
                        Mathf.Max(2 * probability - 1, 0.0f),
                        2 * Mathf.Min(1 - probability, probability) + Mathf.Max(2 * probability - 1, 0.0f));
                    // Uniform draw of width 0.5 starting at p - 0.25 clamped to 0..0.5; for p =
                    // 0.6 it is 0.35 to 0.85, for p = 0.2 it is 0 to 0.5.
                    float enemyProbability = UnityEngine.Random.Range(
                        Mathf.Max(Mathf.Min(probability - 0.25f, 0.5f), 0.0f),
                        Mathf.Max(Mathf.Min(probability - .25f, 0.5f), 0.0f) + 0.5f);
                    // Average of both draws; for p between 0.25 and 0.75 its mean equals p, so 0.6
                    // in the example above.
                    float result = 0.5f * (defProbability + enemyProbability);
                    step = getStepResult(result);
                }
                turnEnd();
            }
            // isWin.Value requires the model to hold a win result once isBattleComplete is true.
            return _battleModel.isWin.Value;
        }

        public void setNextEnemy(GOHero enemy) {
            // turnEnd passes null here after every turn.
            _ai.setNextEnemy(enemy);
        }

        /// <summary>
        /// Проверить на фаталити
        /// </summary>
        public BattleStep tryFatality() {
            // Stores the result, so the next getNextStep plays it instead of a normal turn; null
            // means no fatality.
            _fatalityStep = tryFatalityInner();
            return _fatalityStep;
        }

        /// <summary>
        /// Checks whether the pending attack would be a finishing blow, using newStep or, when none
        /// is given, the current step.
        /// </summary>
        private BattleStep tryFatalityInner(BattleStep newStep = null) {
            if (newStep == null)
            {
                newStep = _currentStep;
            }

            if (newStep == null)
                return null;
             
            //вытащим анимации и урон атаки в случае если она произойдет
            BattleStep step = _currentAbility.turnContinued(0, false);
            checkAttackPreview(step);

            bool isFatality = false;

            //search defending hero
            GOHero defender = _heroes[Array.Find(
                                            newStep.Heroes,
                                            hero => hero.Role == HeroRole.Defender).Id
                                ];

            // All five must hold: the first hero in the step has fatality enabled, the defender is
            // already below base max health, fatality is switched on, the preview kills, and the
            // defender is the last live hero on its side.
            isFatality = _battleModel.getHero(newStep.Heroes[0].Id).FatalityEnabled &&
                         defender.CurrentHealth < defender.BaseMaxHealth &&
                         _isUseFatality &&
                         step.isDeathType &&
                         _heroes.FindAll(hero => hero.Side == defender.Side && hero.IsLive).Count == 1;

            if (isFatality) {
                BattleStep resultStep = step;
                // Fatality when the first step hero is a player, FatalityDefend otherwise.
                resultStep.ActionType =
                    (int)resultStep.Heroes[0].Side == (int)HeroSide.Player ? SequenceType.Fatality : SequenceType.FatalityDefend;
                // A fatality costs player rage 0.1, shown at once.
                _playerRage.addRage(-.1f, 0, true);
                _log.Log(LogTag, "Fatality!");
                return resultStep;
            }

            return null;
        }

        private BattleStep turn() {
            // Picks the kind of turn for the queue head: a poison tick, passive poison followed by
            // a stunned or general turn, a stunned turn, or a general turn.
            int heroId = _currentTurnData.heroId;
            bool isAttack = _currentTurnData != null &&
                            _currentTurnData.abilityType == AbilityType.Attack;

            // The poison tick is its own step. turnEnd keeps the queue entry after a poison step,
            // and on the next call _prevPoisonedHero equals heroId, so the hero acts. E.g. hero 3:
            // the first call sets 3 and returns poisonTurn; the second skips poison, resets to -1
            // and plays generalTurn.
            if (_currentHero.HeroBuffs.Poisoned && isAttack && _prevPoisonedHero != heroId) {
                _prevPoisonedHero = heroId;
                return poisonTurn();
            }

            // Passive poison reduces health directly here, outside applyDamage, and a surviving
            // hero still acts in this same step.
            if (_currentHero.HeroBuffs.PoisonedPassive && isAttack && _prevPoisonedHero != heroId) {
                _prevPoisonedHero = heroId;

                Damage damage = new Damage();
                damage.addDamage("Poison", _currentHero.HeroBuffs.PoisonDamage, DamageType.Base);
                _currentHero.CurrentHealth -= damage.fullDamage;
                _log.LogFormat(LogTag, "Passive poison damage: {0}", damage.fullDamage);

                // If that damage kills the hero, a poison step is returned instead of an action.
                if (_currentHero.IsLive == false) {
                    return poisonTurn();
                }

                if (onAdditionalDamage != null)
                    onAdditionalDamage(heroId, damage);

                if (_currentHero.HeroBuffs.Stun) {
                    return stunnedTurn();
                }

                return generalTurn();
            }

            // Stun takes the turn; resetting to -1 lets a later queued turn tick poison again.
            if (_currentHero.HeroBuffs.Stun) {
                _prevPoisonedHero = -1;
                return stunnedTurn();
            }
            

            _prevPoisonedHero = -1;
            return generalTurn();
        }

        private BattleStep generalTurn () {
            // Starts as a step holding only the attacker, which is returned as is when no ability
            // can be found.
            BattleStep step = new BattleStep();
            BattleStepHero battleHero = new BattleStepHero();
            battleHero.Id = getHeroId(_currentHero);
            battleHero.Role = HeroRole.Attacker;
            battleHero.Side = _currentHero.Side;
            step.Heroes = new BattleStepHero[]{battleHero};

            // The AI chooses which of the hero's abilities matches the queued turn type.
            GOHeroAbility abilityData = _ai.getHeroAbility(_currentHero, _currentTurnData.abilityType);
                
            if (abilityData == null) {
                _log.LogFormat(LogTag, "Hero {0} does't have ability {1}!", _currentHero.HeroName, _currentTurnData.abilityType);
                return step;
            }

            // _currentAbility stays set after this turn, so getStepResult and tryFatality continue
            // this same ability.
            _currentAbility = _abilityFactory.getAbility(abilityData.AbilityName);
            if (_currentAbility == null) {
                _log.LogErrorFormat(LogTag, "Can't find an ability '{0}' for '{1}'", abilityData.AbilityName, _currentHero.HeroName);
                return step;
            }
                
            _currentAbility.setUp(_currentHero, _heroes, abilityData, _ai, this);

            step = _currentAbility.turn();
            // Records the passive ability that granted this turn, if any, e.g. an extra free
            // attack.
            step.PassiveAbility = _currentTurnData.causePassiveAbility;


            // calculation correct before hp damage
            for (int currentHeroIndex = 0; currentHeroIndex < _heroes.Count; currentHeroIndex++) {

                GOHero currentHero = _heroes[currentHeroIndex];

                var abilitiesList = currentHero.HeroAbilities.FindAll(
                                            abil => abil.AbilityType == AbilityType.Passive);

                BattleStepHero turnHero = Array.Find(step.Heroes,
                                                stepHero => stepHero.Id == currentHeroIndex);

                //проверяем пассивные умения (перед следующим ходом)
                for (int j = 0; j < abilitiesList.Count; j++) {
                    IHeroAbility heroAbility = _abilityFactory.getAbility(abilitiesList[j].AbilityName);
                    if (heroAbility != null) {
                        heroAbility.setUp(currentHero, _heroes, abilitiesList[j], _ai, this);
                        step = heroAbility.turnCorrectBeforeDamage(
                                    step,
                                    turnHero != null ? turnHero.Role : HeroRole.Neutral
                                    );
                    }
                }
            }

            // Only a basic enemy attack that was not dodged is checked for fatality here; a match
            // replaces the step.
            if (step.SpecialName == "attack" && step.turnSide == HeroSide.Enemy && (step.ActionType != SequenceType.Dodge && step.ActionType != SequenceType.DodgeDefend)) {
                BattleStep fatalityStep = tryFatalityInner(step);

                if (fatalityStep != null)
                    step = fatalityStep;
            }

            return step;
        }

        /// <summary>
        /// Случается, если герой был отравлен
        /// </summary>
        private BattleStep poisonTurn() {
            // Builds a step in which the current hero takes its poison damage; applyDamage in
            // getNextStep subtracts it later.
            BattleStep step = new BattleStep();
            // Enemy heroes get Poison, player heroes PoisonDefend.
            step.ActionType =
                (int)_currentHero.Side == (int)HeroSide.Enemy ? SequenceType.Poison : SequenceType.PoisonDefend;
            step.SpecialName = "Poison";

            BattleStepHero battleHero = new BattleStepHero();
            battleHero.Id = getHeroId(_currentHero);
            Damage damage = new Damage();
            damage.addDamage("Poison", _currentHero.HeroBuffs.PoisonDamage, DamageType.Base);
            battleHero.Damage = damage;

            // Each poison buff loses one round, but only on Attack turns.
            for (int i = 0; i < _currentHero.HeroBuffs.Count; i++) {
                if (_currentHero.HeroBuffs[i].Poisoned && 
                    _currentTurnData.abilityType == AbilityType.Attack) {
                    _currentHero.HeroBuffs[i].Rounds--;
                }
            }

            step.Heroes = new BattleStepHero[]{battleHero};
            var abilitiesList = _currentHero.HeroAbilities.FindAll(
                                                abil => abil.AbilityType == AbilityType.Passive);

            //проверяем пассивные умения (перед следующим ходом)
            for (int j = 0; j < abilitiesList.Count; j++) {
                IHeroAbility heroAbility = _abilityFactory.getAbility(abilitiesList[j].AbilityName);
                if (heroAbility != null) {
                    heroAbility.setUp(_currentHero, _heroes, abilitiesList[j], _ai, this);
                    step = heroAbility.turnCorrectBeforeDamage(step, battleHero != null ? battleHero.Role : HeroRole.Neutral);
                }
            }

            return step;
        }

        private BattleStep stunnedTurn() {
            BattleStep step = new BattleStep();
            step.ActionType =
                (int)_currentHero.Side == (int)HeroSide.Player ? SequenceType.StunDefend : SequenceType.Stun;

            BattleStepHero battleHero = new BattleStepHero();
            battleHero.Id = getHeroId(_currentHero);

            step.Heroes = new BattleStepHero[]{battleHero};

            // Needs at least two queue entries; an Active turn directly behind the stunned one is
            // dropped.
            if (_heroesOrder[1].abilityType == AbilityType.Active) {
                _heroesOrder.RemoveAt(1);
            }

            // Every stun buff is made finite with zero rounds left.
            for (int i = 0; i < _currentHero.HeroBuffs.Count; i++) {
                if (_currentHero.HeroBuffs[i].Stun) {
                    _currentHero.HeroBuffs[i].IsInfinite = false;
                    _currentHero.HeroBuffs[i].Rounds = 0;
                }
            }

            return step;
        }

        private BattleStep turnContinued(float result) {
            // Continues _currentAbility with the outcome and lets every hero's passive abilities
            // correct the step before damage. With no current ability it logs and returns a new
            // BattleStep.
            if (_currentAbility != null) {
                BattleStep step = _currentAbility.turnContinued(result);

                // calculation correct before hp damage
                for (int currentHeroIndex = 0; currentHeroIndex < _heroes.Count; currentHeroIndex++) {

                    GOHero currentHero = _heroes[currentHeroIndex];

                    var abilitiesList = currentHero.HeroAbilities.FindAll(
                                                abil => abil.AbilityType == AbilityType.Passive);

                    BattleStepHero turnHero = Array.Find(step.Heroes,
                                                    stepHero => stepHero.Id == currentHeroIndex);

                    //проверяем пассивные умения (перед следующим ходом)
                    for (int j = 0; j < abilitiesList.Count; j++) {
                        IHeroAbility heroAbility = _abilityFactory.getAbility(abilitiesList[j].AbilityName);
                        if (heroAbility != null) {
                            heroAbility.setUp(currentHero, _heroes, abilitiesList[j], _ai, this);
                            step = heroAbility.turnContinueCorrectBeforeDamage(
                                        step,
                                        turnHero != null ? turnHero.Role : HeroRole.Neutral
                                        );
                        }
                    }
                }

                return step;
            }
            else {
                _log.LogFormat(LogTag, "Current ability not found");
                return new BattleStep();
            }
        }

        private bool checkNonPoisonStep() {
            // Reads the last recorded step, so at least one step must exist. Returns false for all
            // four poison action types.
            return _resultSteps[_resultSteps.Count-1].ActionType != SequenceType.Poison &&
                   _resultSteps[_resultSteps.Count-1].ActionType != SequenceType.PoisonDefend &&
                   _resultSteps[_resultSteps.Count-1].ActionType != SequenceType.PoisonDeath &&
                   _resultSteps[_resultSteps.Count-1].ActionType != SequenceType.PoisonDefendDeath;
        }

        public void turnEnd() {


            // After a poison step the head entry is kept, so the same hero plays its real turn
            // next; otherwise it is removed as done.
            HeroTurnMeta newOrderMeta = _heroesOrder[0];
            if (checkNonPoisonStep()) {
                _heroesOrder.RemoveAt(0);//сделал
                // add hero turn in order

                if (newOrderMeta.abilityType != AbilityType.Active &&
                    newOrderMeta.abilityType != AbilityType.Passive) {
                    
                    // free attack
                    if (newOrderMeta.abilityType == AbilityType.Attack && _currentStep.isDeathType) {
                        HeroTurnMeta freeAttackMeta= new HeroTurnMeta {
                            abilityType = AbilityType.FreeAttack,
                            heroId = newOrderMeta.heroId
                        };
                        insertHeroTurn(0, freeAttackMeta);
                        freeAttackMeta.cannotBeInterapt = true;
                        _log.Log(LogTag, "<b>Next turn is free attack (death)</b>");
                    }
                    //проверяем другие источники фри-аттак
                    else {
                        //поиск пассивки, дающей дополнительные фри-атаки
                        GOHero currentHero = _heroes[newOrderMeta.heroId];
                        // The first ability with a positive additional_freeattack_chance is the
                        // one used for the roll.
                        GOHeroAbility additionalFreeAttackAbility = currentHero.HeroAbilities.Find(ability => {
                            return ability.additional_freeattack_chance > 0;
                        });

                        //если пассивный атакующий герой полностью подпадает под бафф фри-атаки из пассивки
                        if (newOrderMeta.abilityType == AbilityType.Attack && 
                            !currentHero.HeroBuffs.Stun && 
                            additionalFreeAttackAbility != null &&
                            _rnd.isChanceSuccess(additionalFreeAttackAbility.additional_freeattack_chance)) {

                            HeroTurnMeta freeAttackMeta= new HeroTurnMeta { 
                                abilityType = AbilityType.FreeAttack,
                                heroId = newOrderMeta.heroId
                            };
                            insertHeroTurn(0, freeAttackMeta);
                            freeAttackMeta.cannotBeInterapt = true;
                            freeAttackMeta.causePassiveAbility = additionalFreeAttackAbility;

                            _log.Log(LogTag, "<b>Next turn is additional free attack (ability)</b>");
                        }
                        else {
                            // Otherwise the hero's next regular attack goes to the back. E.g. [A,
                            // B, C] after A's plain attack becomes [B, C, A]; after a kill it
                            // becomes [A free, B, C], and A's Attack returns to the back once the
                            // free attack ends.
                            _heroesOrder.Add(new HeroTurnMeta {
                                abilityType = AbilityType.Attack,
                                heroId = newOrderMeta.heroId
                            });
                        }
                    }
                }
            }


            // pass order to dead heroes
            for (int i = 0; i < _heroesOrder.Count; i++) {
                // Moves entries of dead heroes from the front to the back, checking at most Count
                // times; e.g. [X dead, B] becomes [B, X].
                if (_battleModel.getHero(_heroesOrder[0].heroId).IsLive == false) {
                    HeroTurnMeta firstMeta = _heroesOrder[0];
                    _heroesOrder.RemoveAt(0);
                    _heroesOrder.Add(firstMeta);
                }
            }

            // Queued Active turns of stunned heroes are dropped before buffs update.
            clearStunnedActiveAttacks();

            updateBuffs();

            setNextEnemy(null);

            if (onHeroesOrderChange != null)
                onHeroesOrderChange.Invoke();

            // Runs after the queue is final, so it sees the entry about to play.
            calculateTurnsCount();
        }

        private void calculateTurnsCount () {
            HeroTurnMeta newOrderMeta = _heroesOrder != null && _heroesOrder.Count > 0 ? _heroesOrder[0] : null;

            if (newOrderMeta == null)
                return;

            // Counts only a turn about to start as a regular Attack while the battle goes on, and
            // not after a poison step, whose entry is played again.
            if (!_battleModel.isBattleComplete && !isBattleEnd &&
               checkNonPoisonStep() &&
               newOrderMeta.abilityType == AbilityType.Attack) {

                _heroesTurnsCount ++;

                if (onHeroesTurnsCountChanged != null)
                    onHeroesTurnsCountChanged();

                _log.LogFormat(LogTag, "Turns count: {0}", _heroesTurnsCount);
            }
        }

        public void updateBuffs() {
            // Order matters: buffs react to the finished step first, then invalid ones are
            // removed, then newly added ones are activated.
            checkBuffs();
            removeBuffs();

            activateNewBuffs();
        }

        public bool isBattleWillEnd(BattleStepHero[] heroes) {
            // True if any battle-end modification predicts an end for the given step heroes; it
            // does not give the win result.
            bool result = _battleEndModifications.Any(mod => mod.isBattleWillEnd(_heroes, heroes));
            return result;
        }

        public void insertHeroTurn(int position, HeroTurnMeta turnMeta) {

            bool added = false;
            // Inserts at position or later, skipping entries marked cannotBeInterapt unless
            // turnMeta is itself marked. If no place is found it appends. E.g. [A marked, B, C]
            // with an unmarked entry at 0 gives [A, new, B, C].
            for (int i = position; i < _heroesOrder.Count; i++) {
                if (i >= position) {
                    if (turnMeta.cannotBeInterapt || 
                        (_heroesOrder.Count >= i && !_heroesOrder[i].cannotBeInterapt)) {
                        _heroesOrder.Insert(i, turnMeta);
                        added = true;
                        break;
                    }
                }
            }

            if (!added)
                _heroesOrder.Add(turnMeta);

            // Only Passive turns raise onCreateSpecialTurn here, with false.
            if (turnMeta.abilityType == AbilityType.Passive && onCreateSpecialTurn != null) {
                onCreateSpecialTurn(turnMeta.heroId, false);
            }
        }

        private void activateAbilities(GOHero hero) {
            for (int i = 0; i < hero.HeroAbilities.Count; i++) {

                var ability = hero.HeroAbilities[i];
                // Unknown ability names are logged and skipped.
                IHeroAbility heroAbility = _abilityFactory.getAbility(ability.AbilityName);

                if (heroAbility != null) {
                    heroAbility.setUp(hero, _heroes, ability, _ai, this);
                    heroAbility.beforeBattle();
                }
                else {
                    _log.LogErrorFormat(LogTag, "Can't find an ability '{0}' for '{1}'", ability.AbilityName, hero.HeroName);
                }
            }
        }

        /// <summary>
        /// Сортирует атакующих героев в _heroesOrder
        /// </summary>
        private void sortHeroes() {
            List<GOHero> tempHeroesAlliance = new List<GOHero>(_heroes.FindAll(hero => hero.IsLive));

            // First pass orders live heroes by initiative, highest first.
            tempHeroesAlliance.Sort((GOHero hero1, GOHero hero2) => { return getHeroInitiative(hero2).CompareTo(getHeroInitiative(hero1)); });
            // Костыль: метод List.Sort нестабилен (обмен значениями при равенстве элементов происходит нерегулярно), поэтому используем многопроходную сортировку.
            for (int iteration = 0; iteration < SortCount; iteration++) {
                // OrderBy is stable and ties get fresh random keys from _rnd, so heroes with equal
                // initiative come out in random order while unequal ones keep descending
                // initiative.
                tempHeroesAlliance = tempHeroesAlliance.OrderByDescending(hero => getHeroInitiative(hero))
                    .ThenBy(hero => _rnd.Next(0, int.MaxValue)).ToList();
            }

            // Each live hero gets one Attack entry, and the previous queue is replaced.
            _heroesOrder = tempHeroesAlliance.ConvertAll(hero => new HeroTurnMeta { heroId = getHeroId(hero), abilityType = AbilityType.Attack });
        }

        /// <summary>
        /// Возвращает инициативу героя с учётом инициативы от баффов и дебаффов
        /// </summary>
        /// <param name="hero"></param>
        /// <returns></returns>
        private float getHeroInitiative(GOHero hero) {
            // Base initiative plus the buff modifier; e.g. 10 base with -2 from buffs sorts as 8.
            return hero.BaseInitiative + hero.HeroBuffs.InitiativeMod;
        }

        /// <summary>
        /// Наносит урон по предложенному степу, ставит ожидание в зависимости от результата
        /// </summary>
        /// <param name="step"></param>
        private void applyDamage(BattleStep step) {
            for (int i = 0; i < step.Heroes.Length; i++) {
                BattleStepHero heroInfo = step.Heroes[i];

                IBattleModel battleModel = _battleModel;
                GOHero hero = battleModel.getHero(heroInfo.Id);

                // Health drops by full damage, then rises by heal. Player-side damage and heal go
                // to dmg_taken and heal, other sides' damage to dmg.
                hero.CurrentHealth -= heroInfo.Damage.fullDamage;
                hero.CurrentHealth += heroInfo.Heal;
                if (hero.Side == HeroSide.Player) {
                    dmg_taken += heroInfo.Damage.fullDamage;
                    heal += heroInfo.Heal;
                } else {
                    dmg += heroInfo.Damage.fullDamage;
                }


                // This method only ever sets IsDead, never clears it.
                if (!heroInfo.IsDead)
                    heroInfo.IsDead = !hero.IsLive;
            }

            logDamage(step);
        }

        /// <summary>
        /// Проверяет будет ли персонаж мертв после потенциального удара 
        /// Если будет, обновит step.isDead
        /// </summary>
        /// <param name="step"></param>
        private void checkAttackPreview(BattleStep step) {
            for (int i = 0; i < step.Heroes.Length; i++) {
                BattleStepHero heroInfo = step.Heroes[i];
                IBattleModel battleModel = _battleModel;
                GOHero hero = battleModel.getHero(heroInfo.Id);
                // Works on a copy of health, so heroes are unchanged; e.g. 30 health, 35 damage
                // and 0 heal give -5 and mark IsDead.
                float dmgHp = hero.CurrentHealth;

                dmgHp -= heroInfo.Damage.fullDamage;
                dmgHp += heroInfo.Heal;

                if (!heroInfo.IsDead)
                    heroInfo.IsDead = (dmgHp <= 0);
            }
        }

        private void turnStart() {
            // Takes the head of _heroesOrder as the current turn; the queue must not be empty.
            _turnId++;

            _currentTurnData = _heroesOrder[0];

            _currentHero = getNextHero();

            if (onHeroesOrderChange != null)
                onHeroesOrderChange();

            if (_currentHero == null) {
                _log.LogError(LogTag, "Next turn hero not found!");
            }

            _log.LogFormat(LogTag, "Turn {0}: {1} ({2})", _turnId, _currentHero.Side.ToString(), _currentTurnData.abilityType.ToString());
        }

        /// <summary>
        /// Возвращает героя, который сейчас ходит.
        /// </summary>
        /// <returns></returns>
        private GOHero getNextHero() {
            if (_heroesOrder.Count == 0) return null;

            // The hero is found by the queued heroId as an index into _heroes.
            GOHero hero = _heroes[_currentTurnData.heroId];
            return hero;
        }

        private int getHeroId (GOHero hero) {
            // Linear search; returns -1 for a hero not in _heroes.
            return _heroes.IndexOf(hero);
        }

        #region ai

        /// <param name="tacticsCount">Максимальное значение тактики, возвращаемой AI.</param>
        /// <returns>Код тактики, начиная с 0.</returns>
        public int getAITactic(int tacticsCount, bool isPlayer)
        {
            // tacticsCount is the upper bound of the code returned by the AI.
            return _ai.getTactic(tacticsCount, isPlayer);
        }

        /// <summary>
        /// Автоматическое использование ярости
        /// </summary>
        private void autoUseRage (HeroSide attackerSide, HeroSide defenderSide) {
            // Candidates are live heroes of attackerSide with no Active turn already queued. The
            // AI picks one against live defenders, and null means no rage is used.
            List<int> rageHeroIds = _heroesOrder.FindAll(
                                        turnMeta => turnMeta.abilityType == AbilityType.Active
                                    ).ConvertAll(turnMeta => turnMeta.heroId);

            List<GOHero> heroes = new List<GOHero>();
            for (int i = 0; i < _heroes.Count; i++) {
                if (_heroes[i].IsLive && _heroes[i].Side == attackerSide && !rageHeroIds.Contains(i)) {
                    heroes.Add(_heroes[i]);
                }
            }

            GOHero[] enemies = _heroes.FindAll(hero => hero.IsLive && hero.Side == defenderSide).ToArray();

            GOHero specialHero = _ai.getHeroWithSpecial(heroes.ToArray(), enemies);

            if (specialHero != null) {
                useRage(getHeroId(specialHero), attackerSide);
            }
        }

        #endregion

        #region Rage

        public float getPlayerRage() {
            return _playerRage.rageValue;
        }

        public string getPlayerRageDescription() {
            return _playerRage.getRageDescription();
        }

        public void useRage(int heroId) {
            // Public entry for the player side only.
            useRage(heroId, HeroSide.Player);
        }

        private void useRage(int heroId, HeroSide side) {
            // Does nothing when the hero already has an Active turn queued or the side's rage is
            // not full; otherwise spends the rage and queues the ability.
            if (_heroesOrder.Find(turnMeta => turnMeta.heroId == heroId && turnMeta.abilityType == AbilityType.Active) != null)
                return;

            var rage = side == HeroSide.Player ? _playerRage : _enemyRage;
            if (!rage.isMaxRage)
                return;

            rage.useRage();

            activateHeroAbility(heroId, side);
        }

        public void activateHeroAbility(int heroId, HeroSide side) {
            // Queues an Active turn right after the hero's next Attack entry. With no Attack entry
            // IndexOf(null) gives -1, so insertion starts at 0. No rage is checked or spent here.
            var index = _heroesOrder.IndexOf(_heroesOrder.Find(turnMeta => turnMeta.heroId == heroId &&
                            turnMeta.abilityType == AbilityType.Attack));
            insertHeroTurn(index + 1, new HeroTurnMeta {
                heroId = heroId,
                abilityType = AbilityType.Active
            });

            if (onCreateSpecialTurn != null)
                onCreateSpecialTurn(heroId, true);
        }

        /// <summary>
        /// Расчитывает прирост ярости сторон по шагу боя.
        /// </summary>
        private void calculateRage(BattleStep step) {
            // Rage has three sources: a flat attackRage for the attacker of a damaging plain
            // attack, an amount from the side's calculator for every hero with a role, and
            // SpecialRageValue for defenders hit by an opposing special attack.
            if (!_isUseRage) {
                return;
            }

            BattleGeneratorRage rage = null;

            //hero who make an attack or spec attack
            BattleStepHero attackerHero = Array.Find(
                    step.Heroes,
                    hero => hero.Role == HeroRole.Attacker
                );

            // tempHero is the attacker; its level feeds the rage calculation for every hero below.
            GOHero tempHero = attackerHero != null ? _heroes[attackerHero.Id] : null;

            BattleStepHero defender = Array.Find(
                                            step.Heroes,
                                            hero => hero.Role == HeroRole.Defender
                                        );

            if (step.ActionType != SequenceType.Fatality &&
                step.ActionType != SequenceType.FatalityDefend &&
                !step.isSpecial &&
                attackerHero != null &&
                defender != null &&
                defender.Damage.fullDamage != 0) {

                rage = _battleModel.isPlayerHero(attackerHero.Id) ? _playerRage : _enemyRage;

                float _damage = _battleModel.battleParameters.parameters.attackRage;
                
                GOHero hero = _battleModel.getHero(attackerHero.Id);
                rage.addRage(_damage, hero.HeroBuffs.AdditionalRageCoef, false);
            }

            for (int i = 0; i < step.Heroes.Length; i++) {

                BattleStepHero battleHero = step.Heroes[i];

			GOHero hero = _heroes [battleHero.Id];

                // Each hero's rage goes to its own side.
                rage = _battleModel.isPlayerHero(battleHero.Id) ? _playerRage : _enemyRage;

                //note: not active attack
                if (battleHero.Role == HeroRole.Neutral) {
                    continue;
                }

                // Special is detected by name, so any action type whose name contains it counts,
                // e.g. SpecialDefend or SpecialDeath.
                float _damage = rage.calculateRage(
                    step.ActionType.ToString().Contains(SequenceType.Special.ToString()),
                    battleHero.Damage.fullDamage,
                    battleHero.Damage.getDamageByTypes(DamageType.Base),
                    _turnId,
                    tempHero.Level,
                    (int)hero.Rarity
                );

                rage.addRage(_damage, hero.HeroBuffs.AdditionalRageCoef, false);
            }

            //попадание спец атакой - защитникам добавляется ярость
            if (step.ActionType.ToString().Contains(SequenceType.Special.ToString())) {
                BattleStepHero[] battleHeroes = Array.FindAll(
                                            step.Heroes,
                                            hero => hero.Role == HeroRole.Defender
                );
                // Applies only when the defenders are on the other side from the attacker, judged
                // by the first defender.
                if (attackerHero != null && battleHeroes != null && battleHeroes.Length > 0 && attackerHero.Side != battleHeroes[0].Side) {
                    for (int i = 0; i < battleHeroes.Length; i++) {
                        GOHero attackedHero = _heroes[battleHeroes[i].Id];
                        rage = _battleModel.isPlayerHero(battleHeroes[i].Id) ? _playerRage : _enemyRage;
                        rage.addRage(attackedHero.HeroBuffs.SpecialRageValue, 0, false);
                    }
                }
            }
        }

        private void playerRageChanged(float newRageValue, float changeValue, string rageDescription, bool showImmediately=false) {
            // Changes not shown at once only flag _currentStep for later display; immediate ones
            // raise onRageChanged.
            if (changeValue != 0) {
                _log.LogFormat(LogTag, "Player rage changed: {0} ({1})", changeValue, newRageValue);
            }

            if (!showImmediately) {
                _currentStep.IsRageChange = true;
            }
            else if (onRageChanged != null) {
                onRageChanged (true, newRageValue, rageDescription);
            }
        }

        private void enemyRageChanged(float newRageValue, float changeValue, string rageDescription, bool showImmediately=false) {
            // Enemy rage changes are only logged and raise no event.
            if (changeValue != 0) {
                _log.LogFormat(LogTag, "Enemy rage changed: {0} ({1})", changeValue, newRageValue);
            }
        }

        public void addRageToSide(HeroSide side, float rageValue) {
            // Ignored when rage is disabled; otherwise added with a zero coefficient and shown at
            // once.
            if (!_isUseRage) {
                return;
            }

            if (side == HeroSide.Player) {
                _playerRage.addRage(rageValue, 0, true);
            }
            else {
                _enemyRage.addRage(rageValue, 0, true);
            }
        }

        #endregion

        #region Buffs

        private void checkBuffs() {
            // Tactic buffs of every hero are removed first, then each hero in the current step
            // updates its buffs from its role, whether the step dealt damage and whether it was
            // special.
            removeTacticsBuff();

            if (_currentStep != null) {
                for (int i=0; i < _currentStep.Heroes.Length; i++) {

                    GOHero hero = _battleModel.getHero(_currentStep.Heroes[i].Id);

                    hero.HeroBuffs.checkBuffs(_currentStep.Heroes[i].Role, _currentStep.isStepWithDamage, _currentStep.isSpecial);
                }
            }
        }

		private void removeTacticsBuff() {
			for(int i = 0; i < _heroes.Count; i++) {
				_heroes[i].HeroBuffs.removeTacticBuff();
			}
		}

        private void removeBuffs() {
            for (int i = 0; i < _heroes.Count; i++) {
                _heroes[i].HeroBuffs.removeInvalidBuffs();
            }
        }

        private void activateNewBuffs() {
            for (int i = 0; i < _heroes.Count; i++) {
                _heroes[i].HeroBuffs.activateNewBuffs();
            }
        }

        #endregion

        private void clearStunnedActiveAttacks() {
            // Drops queued Active turns of heroes that are currently stunned.
            _heroesOrder.RemoveAll(e => e.abilityType == AbilityType.Active && 
                                        _battleModel.getHero(e.heroId).HeroBuffs.Stun);
        }

        private void logDamage(BattleStep step) {
            // Logs each hero's damage breakdown and any positive heal.
            if (step == null) { return; }


            foreach (var heroStep in step.Heroes) {
                heroStep.Damage.log();
                if (heroStep.Heal > 0) {
                    _log.LogFormat(LogTag, "Hero {0} heal: {1}", _battleModel.getHero(heroStep.Id).HeroName, heroStep.Heal);                    
                }
            }
        }

        public void setAttackProbability (float newValue) {
            // Kept for getBattleResult, which reads it to build the auto-battle outcome, and also
            // passed to the AI.
            attackProbability = newValue;
            _ai.setAttackProbability(newValue);
        }

        public void setFatality(bool fatality) {
            _isUseFatality = fatality;
        }
    }
}
