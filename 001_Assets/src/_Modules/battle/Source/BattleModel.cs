/*
 * Runs a battle against a queue of enemy packs and records its outcome. init stores the settings,
 * attaches a battle generator with end-of-battle rules, applies buffs and queues the packs.
 * startNextBattleSegment dequeues the next pack, appends it to one growing hero list and hands
 * that list to the generator. generateNextBattleStep then asks the generator for steps, resolving
 * defend steps through a QTE result. Tactics are grouped per side and picked in the generator's
 * pre-attack callback. battleFinish writes kills, stamina and the win flag into the shared
 * BattleResult.
 */
using System.Collections.Generic;
using Core;
using Data.Battle;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Battle.Generator;
using Game.Battle.Modification;
using Game.Quest;
using Game.Sequences;
using Game.Stat;
using System;

namespace Game.Battle
{
	public class BattleModel : IBattleModel
	{
		protected const string LogTag = "BattleModel";

		protected readonly ILog _log;
		protected readonly IGameModel _gameModel;
		protected readonly IGOHeroFactory _heroFactory;
		protected readonly IEventDispatcher _eventDispatcher;
		protected readonly IStatDataAggregator _statDataAggregator;
		protected readonly IPseudorandomTable _pseudorandomTable;
        protected readonly ISimpleLibrary<BattleTactic> _tacticLibrary;
		protected readonly IBattleParameters _battleParameters;

		/// <summary>
		/// Packs are dequeued front first, one per segment; the count left drives isBattleComplete
		/// and the set counters.
		/// </summary>
		private Queue<HeroesPack> _enemiesPack = new Queue<HeroesPack>();
        /// <summary>
        /// Player heroes come first, and each segment's enemies are appended after them without
        /// removing earlier ones, so a hero's index stays valid as its id for the whole battle.
        /// </summary>
        private List<GOHero> _currentHeroes = new List<GOHero>();
        private List<BattleTacticExtension> _playerTactics = new List<BattleTacticExtension>();
        private List<BattleTacticExtension> _aiTactics = new List<BattleTacticExtension>();
		/// <summary>
		/// Number of packs passed to init, kept so that subtracting the queue length gives how many
		/// sets have started.
		/// </summary>
		private int _primaryPacksCount;
		/// <summary>
		/// Indices into _currentHeroes of the most recently added pack; stays null until the first
		/// segment starts.
		/// </summary>
		private List<int> _lastEnemiesSet;
		private int _heroTurnsLimit;
		private Tactic _currentTactic;
		private BattleSettings _battleSettings;
        private BattleResult _battleResult;
		private string _modifier;
		private bool _isAutoBattle;
		private bool _isPauseAutoBattleButtonAvailable;
        
        public BattleModel(
                ILog log,
                IBattleParameters battleParameters,
                IGameModel gameModel,
                IGOHeroFactory heroFactory,
                IEventDispatcher eventDispatcher,
                IStatDataAggregator statDataAggregator,
                IPseudorandomTable pseudorandomTable,
                ISimpleLibrary<BattleTactic> tacticLibrary)
		{
			_log = log;
            _gameModel = gameModel;
			_heroFactory = heroFactory;
			_eventDispatcher = eventDispatcher;
			_statDataAggregator = statDataAggregator;
			_pseudorandomTable = pseudorandomTable;
			_tacticLibrary = tacticLibrary;
			_battleParameters = battleParameters;

			// The seed is the current millisecond, so it is one of 1000 values and varies between
			// runs.
			rnd = new RandomWithChance(DateTime.Now.Millisecond);
		}

		public BattleStep currentStep { get; set; }
		public IBattleParameters battleParameters { get { return _battleParameters; } }
		public IBattleGenerator battleGenerator { get; private set; }
		public int heroTurnsLimit { get { return _heroTurnsLimit; } }
		public bool isHardMode { get { return _battleSettings.isHardMode;} }
        private RandomWithChance rnd { get; set; }

        public bool? isWin { get; set; }

		public virtual string generalBattleId { get; protected set; }
		public virtual string particularBattleId { get; protected set; }
		public virtual string battleArena { get { return "Ship"; } }
		public string modifier { get { return _modifier; } }
		public bool isBattleSegmentComplete { get { return isWin.HasValue; } }
		/// <summary>
		/// Complete once a segment is decided and either no pack is left or that segment was lost;
		/// a won segment with packs still queued leaves the battle running.
		/// </summary>
		public bool isBattleComplete { get { return isBattleSegmentComplete && (_enemiesPack.Count == 0 || !isWin.Value); } }
		public bool isAutoBattle { get { return _isAutoBattle; } }
		public bool isPauseAutoBattleButtonAvailable { get { return _isPauseAutoBattleButtonAvailable; } }
		public int prevPoisonedHeroId { get { return battleGenerator.prevPoisonedHeroId; } }

		public void init(BattleFlowParameters parameters, BattleSettings battleSettings, IBattleGenerator battleGenerator, BattleResult result, bool isAutobattle, bool isPauseAutoBattleButtonAvailable, string modifier, int heroTurnsLimit, Dictionary<string, float> playerBuffs, Dictionary<string, float> enemiesBuff, GOHero[] heroes, HeroesPack[] enemies)
		{
			// Settings must be stored first, because isHardMode below reads them.
			_battleSettings = battleSettings;
			_isAutoBattle = isAutobattle;
			_isPauseAutoBattleButtonAvailable = isPauseAutoBattleButtonAvailable;
			_modifier = modifier;
			_heroTurnsLimit = heroTurnsLimit;
            _battleResult = result;

			// Both sides end on having no living hero; hard mode adds a player loss as soon as one
			// player hero dies.
			var modifications = new List<IBattleEndModification>()
			{
				new NoLiveEnd(HeroSide.Player),
                new NoLiveEnd(HeroSide.Enemy, true),
			};

			if (isHardMode)
				modifications.Add(new OneDeadEnd(HeroSide.Player));

			this.battleGenerator = battleGenerator;
			this.battleGenerator.init(_battleParameters, this, modifications, rnd, parameters.isRageEnabled, parameters.isPassiveAbilitiesAvailable, modifier);
			this.battleGenerator.onPreAttack += preAttackTactic;
			this.battleGenerator.onPostAttack += postAttackTactic;

			_currentHeroes.AddRange(heroes);
            for (int j = 0; j < heroes.Length; j++)
            {
                // Each hero gets its own dodge randomizer, picked by a table index from 0 to 99.
                heroes[j].dodgeRandom = _pseudorandomTable.getRandomizer(rnd.Next(100));

                foreach (var buff in playerBuffs)
                {
                    // Buffs are applied once per dictionary entry per hero; the same entries also
                    // go to every hero of every queued pack below.
                    setBuff(heroes[j], buff.Key, buff.Value);
                }
            }

            for (int i = 0; i < enemies.Length; i++) 
			{
				_enemiesPack.Enqueue(enemies[i]);

                for (int j = 0; j < enemies[i].heroes.Length; j++)
				{
					foreach (var buff in enemiesBuff)
					{
						setBuff(enemies[i].heroes[j], buff.Key, buff.Value);
					}
				}
            }

			// Captured after queuing so that getCurrentSet returns 0 before the first segment
			// starts.
			_primaryPacksCount = enemies.Length;
		}

		public void shutdown()
		{
			battleGenerator.shutdown();
		}

		/// <summary>
		/// Adds an infinite, hidden passive buff named "&lt;buffName&gt;_tt_buff"; any name other
		/// than the three handled ones still adds a buff with no modifier set.
		/// </summary>
		private void setBuff(GOHero hero, string buffName, float buffValue)
		{
			var buff = new GOHeroBuff();
			buff.BuffName = string.Format("{0}_tt_buff", buffName);
			buff.IsInfinite = true;
			buff.BuffType = BuffType.Buff;
			buff.BuffAbilityType = AbilityType.Passive;
			buff.ShowInInterface = false;
			buff.RemoveOnBufferDeath = false;
			buff.IsActive = true;
			switch (buffName)
			{
				case "hero_crit":
					buff.CritChanceMod = buffValue;
					break;
				case "hero_hp":
					// Health is raised on the hero itself and the hero is fully healed, e.g.
					// BaseMaxHealth 200 with value 0.1 gives AdditionalHealth 20, BaseMaxHealth
					// 220 and CurrentHealth 220.
					buff.AdditionalHealth = hero.BaseMaxHealth * buffValue;
					hero.BaseMaxHealth += buff.AdditionalHealth;
					hero.CurrentHealth = hero.BaseMaxHealth;
					break;
				case "hero_dmg":
					buff.DamageCoef = buffValue;
					break;
			}

			hero.HeroBuffs.addBuff(buff);
		}

        /// <summary>
        /// Builds player tactics from the living player heroes, so it needs init to have run first.
        /// </summary>
        public void initBattle()
        {
            if (_battleSettings.isUseTactics)
            {
                _playerTactics = getTactics(_currentHeroes, HeroSide.Player);
            }
        }

		public int getKilledSet()
		{
			// Example: 3 packs with 1 still queued gives 2 started sets; a won segment counts both
			// as killed, otherwise the current one is not counted and the result is 1.
			return (_primaryPacksCount - _enemiesPack.Count) - (isWin.HasValue && isWin.Value ? 0 : 1);
		}

		public int getCurrentSet()
		{
			return _primaryPacksCount - _enemiesPack.Count;
		}

        /// <summary>
        /// Dequeue throws on an empty queue, so call this only while isBattleComplete is false and
        /// a pack remains.
        /// </summary>
        public void startNextBattleSegment ()
        {
			isWin = null;
			var currentEnemies = _enemiesPack.Dequeue();

			GOHero[] newCurrentEnemies = currentEnemies.heroes;
			_lastEnemiesSet = new List<int>();
            for (int i = 0; i < newCurrentEnemies.Length; i ++)
            {
				// Records the indices the new enemies will take once appended, e.g. with 5 heroes
				// already listed, a pack of 2 gets indices 5 and 6.
				_lastEnemiesSet.Add(_currentHeroes.Count + i);
            }

			_currentHeroes.AddRange(newCurrentEnemies);

            for (int j = 0; j < newCurrentEnemies.Length; j++)
            {
                newCurrentEnemies[j].dodgeRandom = _pseudorandomTable.getRandomizer(rnd.Next(100));
            }

			if (_battleSettings.isUseTactics)
			{
				_aiTactics.Clear();
                // Enemy tactics are rebuilt from all living enemies, so survivors of earlier packs
                // also count.
                _aiTactics = getTactics(_currentHeroes, HeroSide.Enemy);
			}

			// The generator is cleared and refilled in list order, keeping its hero order in step
			// with _currentHeroes.
			battleGenerator.removeAllHeroes();

			string heroesInBattle = string.Empty;
            for (int i = 0; i < _currentHeroes.Count; i++)
            {
                battleGenerator.addHero(_currentHeroes[i]);
				heroesInBattle += string.Format("{0} - {1} (HP:{2}, Crit Buff:{3}, Damage Buff:{4})", i, _currentHeroes[i].HeroName, _currentHeroes[i].HeroBuffs.AdditionalHealth, _currentHeroes[i].HeroBuffs.CritChanceMod, _currentHeroes[i].HeroBuffs.DamageCoef);
            }

			_log.LogFormat(LogTag, "Heroes in battle: {0}", heroesInBattle);

        	battleGenerator.prepareNewBattleSegment();
        }

        public BattleStep generateNextBattleStep()
		{
			// Clears the previous step's tactic so it cannot carry over to this step.
			_currentTactic = null;
			currentStep = battleGenerator.getNextStep();

			if (isBattleComplete)
				battleFinish(isWin);

			if (currentStep.ActionType == SequenceType.Defend)
			{
				// Expected QTE success from the generator's attack probability and three tuning
				// coefficients.
				var successEVal = battleParameters.parameters.SuccessEVCoef1 * battleGenerator.attackProbability / battleParameters.parameters.SuccessEVCoef2 + battleParameters.parameters.SuccessEVCoef3;
				// Uniform value whose range is centred on successEVal, e.g. 0.3 gives 0 to 0.6 and
				// 0.7 gives 0.4 to 1.0.
				var sumA = UnityEngine.Random.Range(UnityEngine.Mathf.Max(2f*successEVal-1f, 0), 2f*UnityEngine.Mathf.Min(1f - successEVal, successEVal) + UnityEngine.Mathf.Max(2f*successEVal-1f, 0));
				// Second uniform value over a 0.5-wide range starting at successEVal - 0.25
				// clamped to 0..0.5, e.g. 0.3 gives 0.05 to 0.55; the two are averaged into the
				// QTE result.
				var sumB = UnityEngine.Random.Range(UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(successEVal-0.25f, 0.5f), 0), UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(successEVal-0.25f, 0.5f), 0) + 0.5f);
				currentStep = generateNextBattleStepWithQTE(0.5f* (sumA+sumB));
			}

			if (currentStep.ActionType == SequenceType.FreeDefend)
			{
				// Saved first, because the QTE call replaces currentStep; it is put back only when
				// the free attack succeeds.
				var ability = currentStep.PassiveAbility;
				// Chance runs linearly from QTEminChanceFreeAttack at attackProbability 0 to
				// QTEmaxChanceFreeAttack at 100.
				bool isFreeAttackSuccess = rnd.isChanceSuccess((battleGenerator.attackProbability/100f)*(battleParameters.parameters.QTEmaxChanceFreeAttack-battleParameters.parameters.QTEminChanceFreeAttack)+battleParameters.parameters.QTEminChanceFreeAttack);
				currentStep = generateNextBattleStepWithQTE(isFreeAttackSuccess ? 1f : 0f);
				if (isFreeAttackSuccess) currentStep.PassiveAbility = ability;
                
                currentStep.isQTEWin = isFreeAttackSuccess;
            }

			return currentStep;
		}

		public bool isFatality()
		{
			return battleGenerator.tryFatality() != null;
		}

		public BattleStep generateNextBattleStepWithQTE(float result)
		{
			currentStep = battleGenerator.getStepResult(result);

			if (isBattleComplete)
				battleFinish(isWin);

			return currentStep;
		}

        /// <summary>
        /// Without a started segment the battle is recorded as a win; otherwise the generator
        /// resolves the rest and the current isWin is recorded.
        /// </summary>
        public void generateBattle()
        {
            if (_lastEnemiesSet != null && _lastEnemiesSet.Count > 0)
            {
				battleGenerator.getBattleResult();

				battleFinish(isWin);
            }
            else
            {
                battleFinish(true);
            }
        }

    public GOHero getHero (int heroId)
    {
      if (_currentHeroes.Count > heroId && heroId > -1)
        return _currentHeroes[heroId];
      return null;
    }

    /// <summary>
    /// Compares references and keeps the last match, returning -1 when the hero is absent.
    /// </summary>
    public int getHeroIndex(GOHero hero)
    {
      int index = -1;
      for (int i=0; i<_currentHeroes.Count; ++i)
        if (hero == _currentHeroes[i])
          index = i;
      return index;
    }
    
    public GOHero[] getHeroes ()
    {
      return _currentHeroes.ToArray();
    }

    /// <summary>
    /// Queue.ToArray keeps dequeue order, so element 0 is the next pack; it is added without being
    /// dequeued.
    /// </summary>
    public GOHero[] getHeroesForWeight()
    {
      List<GOHero> heroes = new List<GOHero>(_currentHeroes);
      HeroesPack[] restEnemies = _enemiesPack.ToArray();
      if (restEnemies.Length > 0)
        heroes.AddRange(restEnemies[0].heroes); //добавляет след сет от врагов
      
      return heroes.ToArray();
    }

        public GOHero[] getHeroes(HeroSide side)
        {
			return _currentHeroes.FindAll(hero => hero.Side == side).ToArray();
        }

		public List<int> getLastEnemiesSet()
		{
			return _lastEnemiesSet;
		}
        
        /// <summary>
        /// Unlike getHero, indexes the list directly, so heroId must be a valid index.
        /// </summary>
        public bool isPlayerHero (int heroId)
        {
          return _currentHeroes[heroId].Side == HeroSide.Player;
        }

        public void useAbility (int heroId)
        {
          battleGenerator.useRage(heroId);
        }

        /// <summary>
        /// isWin.Value throws when null, so it must hold a result by the time this runs.
        /// </summary>
        public void battleFinish (bool? isWin, BattleReason reason = BattleReason.Finish)
        {
			this.isWin = isWin;
            _battleResult.heroesStamina = new Dictionary<string, float>();

			bool isTutorialFinished = _gameModel.getGlobalFlag(GlobalFlags.tutorial_finished);
			int enemyIndex = 0;
			var killedEnemies = new List<int>();
			for (int i=0; i<_currentHeroes.Count; ++i)
			{
				var hero = _currentHeroes[i];
				if (hero.Side == HeroSide.Enemy && !hero.IsLive)
					killedEnemies.Add(enemyIndex);
				
				if (hero.Side == HeroSide.Enemy)
					enemyIndex++;

				// Keyed by hero name, so only the first player hero with a given name gets an
				// entry; before the tutorial is finished stamina is 0.
				if (hero.Side == HeroSide.Player&&_battleResult.heroesStamina!=null&&!_battleResult.heroesStamina.ContainsKey(hero.HeroName))
					_battleResult.heroesStamina.Add(hero.HeroName, isTutorialFinished ? getStaminaByHealth(hero.CurrentHealth, hero.BaseMaxHealth)*hero.HeroBuffs.StaminaReductionCoef : 0f);
			}

            _battleResult.isWin = isWin.Value;
			_battleResult.killedEnemies = killedEnemies.ToArray();
            _battleResult.reason = reason;
        }

		public BattleTacticExtension[] getTactics()
		{
			return _playerTactics.ToArray();
		}

		/// <summary>
		/// id is an index into the array from getTactics(); a negative id clears the tactic.
		/// </summary>
		public void setTactic(int id)
		{
			_currentTactic = id > -1 ? new Tactic(_log, this, _playerTactics[id]) : null;
		}

		public BattleTacticExtension getCurrentTactic()
		{
			return _currentTactic == null ? null : _currentTactic.getTacticData();
		}

		private void preAttackTactic(BattleStep step)
		{
			// On an enemy attack against the player, the generator picks an AI tactic by index.
			if (step.turnSide == HeroSide.Enemy && step.SpecialName == "attack" && step.ActionType == SequenceType.Defend && _aiTactics.Count > 0)
			{
				int aiTacticIndex = battleGenerator.getAITactic(_aiTactics.Count, false);
				if (aiTacticIndex > -1)
				{
					BattleTactic aiTactic = _aiTactics[aiTacticIndex].Tactic;
					GOHero firstDefendHero = getHero(step.Heroes[0].Id);
					// A tactic with vampire coefficients is dropped when the first hero listed in
					// the step is already at full health.
					if (firstDefendHero != null && firstDefendHero.CurrentHealth == firstDefendHero.BaseMaxHealth && aiTactic.VampireCoef != null && aiTactic.VampireCoef.Count > 0)
						aiTacticIndex = -1;
				}

				_currentTactic = aiTacticIndex > -1 ? new Tactic(_log, this, _aiTactics[aiTacticIndex]) : null;
			}

            // In auto battle the player's tactic is chosen the same way for the player's attack
            // hits.
            if(isAutoBattle && step.turnSide == HeroSide.Player && step.SpecialName == "attack" && step.ActionType == SequenceType.Hit)
            {
                if(_playerTactics.Count > 0)
                {
                    int aiTacticIndex = battleGenerator.getAITactic(_playerTactics.Count, true);
                    if (aiTacticIndex > -1)
					{
						BattleTactic aiTactic = _playerTactics[aiTacticIndex].Tactic;
					    GOHero firstHitHero = getHero(step.Heroes[0].Id);
					    if (firstHitHero != null && firstHitHero.CurrentHealth == firstHitHero.BaseMaxHealth && aiTactic.VampireCoef != null && aiTactic.VampireCoef.Count > 0)
						    aiTacticIndex = -1;
					}

					_currentTactic = aiTacticIndex > -1 ? new Tactic(_log, this, _playerTactics[aiTacticIndex]) : null;
                }
            }

			if (_currentTactic != null)
				_currentTactic.preAction(step);

            _log.LogFormat(LogTag, "Selected tactic: {0}", _currentTactic == null ? "None" : _currentTactic.getTacticData().TacticName);
		}

		private void postAttackTactic(BattleStep step)
		{
			if (_currentTactic != null)
				_currentTactic.postAction(step);
		}

        /// <summary>
        /// Groups the living heroes of one side by TacticName, the level being how many heroes
        /// share it, e.g. "B", "A", "B" gives A level 1 and B level 2.
        /// </summary>
        private List<BattleTacticExtension> getTactics(List<GOHero> heroes, HeroSide side)
        {
            List<BattleTacticExtension> tactics = new List<BattleTacticExtension>();

            for (int i = 0; i < heroes.Count; i ++)
            {
                if(heroes[i].Side != side || !heroes[i].IsLive)
                    continue;

                var existingTactic = tactics.Find(currentTactic => currentTactic.TacticName == heroes[i].TacticName);
                if(existingTactic == null)
                {
                    tactics.Add(new BattleTacticExtension(heroes[i].TacticName, _tacticLibrary.itemById(heroes[i].TacticName), 1));
                }
                else
                    existingTactic.Level++;
            }

            // Sorting by name keeps tactic indices stable for setTactic and getAITactic.
            tactics.Sort((BattleTacticExtension tactic1, BattleTacticExtension tactic2) => { return tactic1.TacticName.CompareTo(tactic2.TacticName); });

            return tactics;
        }

		/// <summary>
		/// Returns 25 for any health, so recorded stamina is 25 times the hero's
		/// StaminaReductionCoef.
		/// </summary>
		private float getStaminaByHealth(float currentHealth, float maxHealth)
		{
            return 25;
		}
	}
}
