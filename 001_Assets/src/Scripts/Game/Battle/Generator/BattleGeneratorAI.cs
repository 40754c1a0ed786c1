/*
 * Chooses, for a computer-controlled side, which enemy to attack, which of its heroes should use
 * an active ability, and whether to use a tactic, all driven by RandomWithChance rolls and
 * thresholds from IBattleParameters. init must run before any choice, since it supplies the random
 * source, parameters and ability factory and converts attackProbability from percent to a
 * fraction. Enemy choice ranks enemies by danger, gives the ranks probabilities and walks them
 * cumulatively against one roll; setNextEnemy can force the next result once. Ability choice
 * remembers the last chosen ability name between calls to make repeats less likely, and every
 * decision is written to the log.
 */
using System.Collections.Generic;
using Data.GameObjects;
using UnityEngine;
using Data.Battle;
using System;

namespace Game.Battle.Generator
{
	public class BattleGeneratorAI : IBattleGeneratorAI
	{
		private const string LogTag = "BattleGeneratorAI";
		private RandomWithChance _random;
		private IBattleParameters _parameters;
		private HeroAbilityFactory _abilityFactory;
		private GOHero _nextEnemy;
		private string _prevAbilityName;

		/// <summary>
		/// Fraction from 0 to 1 given to the most dangerous enemy; it is set from a percentage in
		/// init and setAttackProbability.
		/// </summary>
		private float _attackProbability;

		private readonly ILog _log;

		public BattleGeneratorAI(ILog log)
		{
			_log = log;
		}

		public void init(RandomWithChance random, IBattleParameters parameters, HeroAbilityFactory abilityFactory)
		{
			_random = random;
			_parameters = parameters;
			_abilityFactory = abilityFactory;
			_prevAbilityName = string.Empty;

			_attackProbability = _parameters.parameters.attackProbability / 100.0f;
		}

		public void shutdown()
		{
		}

		public void setNextEnemy(GOHero enemy)
		{
			_nextEnemy = enemy;
		}

		public GOHero getEnemy(GOHero attacker, GOHero[] enemies, bool isRandomChoise = false)
		{
			// A forced enemy from setNextEnemy is returned and cleared before the list is even
			// checked, so it wins even when enemies is empty.
			if (_nextEnemy != null)
			{
				var nextEnemy = _nextEnemy;
				_nextEnemy = null;
				return nextEnemy;
			}

			if (enemies == null || enemies.Length == 0)
			{
				_log.LogError(LogTag, "Cannot choose enemy from empty list");
				return null;
			}

			var message = new Platform.Log.StringBuilderMuted(_log);
			message += string.Format("Choose enemy for attack.\nEnemies count: {0}\n", enemies.Length);

			//	если врагов один, то и выбор очевиден
			if (enemies.Length == 1)
			{
				message += string.Format("Choose first hero: {0}", enemies[0].HeroName);
				_log.LogFormat(LogTag, message.ToString());
				return enemies[0];
			}

			GOHero enemy = null;
			if (isRandomChoise)
			{
				message += "Choose random hero: ";
				enemy = enemies[_random.Next(enemies.Length)];
				message += enemy.HeroName;
			}
			else
			{
				message += "Choose hero:\n";
				var heroesInfo = getSortedEnemies(attacker, enemies);
				// The probabilities depend on the danger order produced by getSortedEnemies, so
				// sorting must come first.
				setHeroesProbabilities(ref heroesInfo);

				string heroesProbabilities = string.Empty;
				for (int i = 0; i < heroesInfo.Count; i++)
					heroesProbabilities += string.Format("    {0} (dmg_atk: {1}, dmg_def: {2}, st_HP: {3}, danger: {4} chance: {5})\n", heroesInfo[i].hero.HeroName, heroesInfo[i].damage_attack, heroesInfo[i].damage_defend, heroesInfo[i].normalizeHP, heroesInfo[i].danger, heroesInfo[i].probability);
				message += string.Format("Sorted heroes with chance:\n{0}", heroesProbabilities);

				// One roll in [0,1) is matched against the running sum of the probabilities.
				double chance = _random.NextDouble();
				enemy = getHeroWithChance(heroesInfo, chance);

				//	бага с возвратом нуля
				if (enemy == null)
				{
					_log.LogErrorFormat(LogTag, "Cannot find hero for chance {0}. Return first hero", chance.ToString());
					// getHeroWithChance gives null when the roll exceeds the summed probabilities,
					// for example when more than three enemies leave the later ranks at zero; the
					// top-ranked enemy is used then.
					enemy = heroesInfo[0].hero;
				}

				message += string.Format("Chance is {0}. Result hero: {1}", chance, enemy.HeroName);
			}

			_log.LogFormat(LogTag, message.ToString());
			return enemy;
		}

		#region Enemy choose rules

		//	внутренний класс для обдумывания ответа
		private class HeroDamageInfo
		{
			public GOHero hero;
			public float damage_attack;
			public float damage_defend;
			/// <summary>
			/// Hits the attacker needs to bring this enemy's current health to zero, rounded up.
			/// </summary>
			public float normalizeHP;
			/// <summary>
			/// Damage this enemy deals to the attacker divided by normalizeHP; the list is sorted
			/// on it.
			/// </summary>
			public float danger;
			public float probability;
		}

		private List<HeroDamageInfo> getSortedEnemies(GOHero attacker, GOHero[] enemies)
		{
			var result = new List<HeroDamageInfo>();
			//	запишем представление о каждом враге как соооношение его хп и урона атакующего и урона врагам (с учетом его брони)
			for (int i = 0; i < enemies.Length; i++)
			{
				var damageFromSelf = new Damage(null, attacker, enemies[i]).fullDamage;
				var damageToSelf = new Damage(null, enemies[i], attacker).fullDamage;
				// Example: 250 health against 100 damage gives ceil(2.5) = 3 hits. Zero damage is
				// treated as 1 so the division stays defined.
				var normalizeHP = (int)Math.Ceiling((float)enemies[i].CurrentHealth / (damageFromSelf == 0.0f ? 1.0f : damageFromSelf));
				// With damageToSelf 60 and 3 hits, danger is 20; an enemy dealing no damage gets
				// 0.
				var danger = damageToSelf == 0.0f ? 0.0f : (float)damageToSelf / normalizeHP;
				result.Add(
					new HeroDamageInfo
					{
						hero = enemies[i],
						damage_attack = damageFromSelf,
						damage_defend = damageToSelf,
						normalizeHP = normalizeHP,
						danger = danger
					});
			}

			// Sorted by descending danger, so index 0 is the enemy picked with _attackProbability.
			result.Sort((hero1, hero2) => hero2.danger.CompareTo(hero1.danger));
			return result;
		}

		private void setHeroesProbabilities(ref List<HeroDamageInfo> heroesInfo)
		{
			// Only the first three ranks are assigned; with more enemies the rest keep probability
			// 0.
			heroesInfo[0].probability = _attackProbability;
			if (heroesInfo.Count == 2)
			{
				heroesInfo[1].probability = 1.0f - heroesInfo[0].probability;
			}
			else if (heroesInfo.Count == 3)
			{
				// The middle rank peaks at maxProbability when _attackProbability is 0.5 and falls
				// linearly toward 0 as it nears 0 or 1. For example, attack 0.5 and max 0.4 give
				// 0.5, 0.4 and 0.1.
				heroesInfo[1].probability = -1.0f * _parameters.parameters.maxProbability * (float)Math.Abs(2.0f * _attackProbability - 1.0f) + _parameters.parameters.maxProbability;
				heroesInfo[2].probability = 1.0f - heroesInfo[0].probability - heroesInfo[1].probability;
			}
		}

		private void normalizeProbabilities(ref List<HeroDamageInfo> heroesInfo)
		{
			float prevDmg = 0.0f;
			int previ = 0;
			for (int i = 0; i < heroesInfo.Count; i++)
			{
				if (i == 0)
				{
					prevDmg = heroesInfo[i].damage_attack;
					previ = i;
					continue;
				}
				else if (heroesInfo[i].damage_attack != prevDmg)
				{
					correctProbs(ref heroesInfo, previ, i);
					prevDmg = heroesInfo[i].damage_attack;
					previ = i;
				}
			}

			correctProbs(ref heroesInfo, previ, heroesInfo.Count);
		}

		private void correctProbs(ref List<HeroDamageInfo> heroesInfo, int from, int to)
		{
			float sum = 0.0f;
			for (int i = from; i < to; i++)
			{
				sum += heroesInfo[i].probability;
			}

			float curProb = sum / (to - from);
			//	запихиваем вероятность
			for (int i = from; i < to; i++)
			{
				heroesInfo[i].probability = curProb;
			}
		}

		private GOHero getHeroWithChance(List<HeroDamageInfo> heroesInfo, double chance)
		{
			// Cumulative walk: with probabilities 0.6, 0.3 and 0.1 and a chance of 0.75, the first
			// sum (0.6) is passed and the walk stops at the second (0.9).
			float probs = 0.0f;
			for (int i = 0; i < heroesInfo.Count; i++)
			{
				probs += heroesInfo[i].probability;
				if (chance <= probs)
				{
					return heroesInfo[i].hero;
				}
			}

			// Reached only when the chance is above the total of all probabilities.
			return null;
		}

		#endregion

		#region Ability choose rules

		//	внутренний класс для обдумывания ответа
		private class HeroAbilityInfo
		{
			public GOHero hero;
			public GOHeroAbility heroAbility;
			/// <summary>
			/// Behaviour object from the factory, queried for the kind of target: single or area,
			/// allies or enemies.
			/// </summary>
			public IHeroAbility abilityObj;
		}

		/// <summary>
		/// Returns the hero whose active ability should fire, or null when no hero in heroes can
		/// act. A first roll under randomAbilityChance picks any hero. Otherwise the combined hero
		/// count decides between area and single-target abilities, and any branch that finds
		/// nothing falls back to a random pick from all candidates.
		/// </summary>
		public GOHero getHeroWithSpecial(GOHero[] heroes, GOHero[] enemies)
		{
			var heroesAbility = getHeroesAbilities(heroes);
			// getHeroesAbilities skips stunned heroes, so a side where every hero is stunned ends
			// here with null.
			if (heroesAbility == null || heroesAbility.Count == 0)
			{
				return null;
			}

			var message = new Platform.Log.StringBuilderMuted(_log);
			message += string.Format("Choose hero special ability.\n Heroes: {0}, enemies: {1}\n", heroes.Length, enemies.Length);

			//	если способность одна, то и выбор очевиден
			if (heroesAbility.Count == 1)
			{
				_log.LogFormat(LogTag, "{0}There is only one hero. Choose his ability.", message);
				return heroesAbility[0].hero;
			}

			HeroAbilityInfo abilityInfo = null;
			double randomVal = _random.NextDouble();
			if (randomVal <= _parameters.parameters.randomAbilityChance)
			{
				message += string.Format("{0} <= {1}. Choose random hero: ", randomVal, _parameters.parameters.randomAbilityChance);
				abilityInfo = getAbility(heroesAbility);
				message += string.Format("{0} with ability {1}\n", abilityInfo.hero, abilityInfo.heroAbility.AbilityName);
			}
			else
			{
				message += string.Format("{0} > {1}. Choose hero.\n", randomVal, _parameters.parameters.randomAbilityChance);
				//	если у нас больше героев, чем задаётся для применения аое, то ...
				if (heroes.Length + enemies.Length >= _parameters.parameters.heroesCountForAOEAbility)
				{
					message += string.Format("Heroes count: {0}. Choose AOE ability\n", heroes.Length + enemies.Length);
					//	выберем только аое способности
					var aoe_abilities = heroesAbility.FindAll(ability => !ability.abilityObj.isEffectOnSingleTarget());

					var aoe_enemies_abilities = aoe_abilities.FindAll(ability => ability.abilityObj.isEffectOnEnemies());
					var aoe_heroes_abilities = aoe_abilities.FindAll(ability => !ability.abilityObj.isEffectOnEnemies());

					double prob_is_aoe = _random.NextDouble();
					if (prob_is_aoe <= _parameters.parameters.probAoeSingle)
					{
						message += string.Format("{0} <= {1}. Choose concrete AOE ability.\n", prob_is_aoe, _parameters.parameters.probAoeSingle);
						// Ally-targeted area abilities are considered only when this side
						// outnumbers the enemy, and enemy-targeted ones only when it is
						// outnumbered. Equal counts choose neither and leave abilityInfo null.
						if (heroes.Length > enemies.Length)
						{
							message += string.Format("Allies heroes is better then enemies. Choose AOE ability on allies.\n");
							message += string.Format("Heroes with AOE ability on allies: {0}\n", aoe_heroes_abilities.Count);
							double prob_who_aoe = _random.NextDouble();
							message += string.Format("Check this: {0} (probability: {1})\n", prob_who_aoe, _parameters.parameters.probBuffAttack);
							// A failed roll here, or an empty filtered list for which getAbility
							// returns null, also leaves abilityInfo null for the fallback below.
							if (prob_who_aoe <= _parameters.parameters.probBuffAttack)
							{
								abilityInfo = getAbility(aoe_heroes_abilities);
							}
						}

						if (heroes.Length < enemies.Length)
						{
							message += string.Format("Enemies heroes is better then allies. Choose AOE ability on enemies.\n");
							message += string.Format("Heroes with AOE ability on enemies: {0}\n", aoe_enemies_abilities.Count);
							double prob_who_aoe = _random.NextDouble();
							message += string.Format("Check this: {0} (probability: {1})\n", prob_who_aoe, _parameters.parameters.probBuffAttack);
							if (prob_who_aoe <= _parameters.parameters.probBuffAttack)
							{
								abilityInfo = getAbility(aoe_enemies_abilities);
							}
						}
					}
				}
				//	либо выбираем одномоментные способности
				else
				{
					message += string.Format("Heroes count: {0}. Choose single ability\n", heroes.Length + enemies.Length);
					var singleAbilities = heroesAbility.FindAll(ability => ability.abilityObj.isEffectOnSingleTarget());
					message += string.Format("Heroes with AOE ability: {0}\n", singleAbilities.Count);
					abilityInfo = getAbility(singleAbilities);
				}
			}

			if (abilityInfo == null)
			{
				message += string.Format("Ability not found yet. Choose random ability\n");
				abilityInfo = getAbility(heroesAbility);
			}

			if (abilityInfo != null)
			{
				message += string.Format("Choose hero {0} whith ability {1}\n", abilityInfo.hero.HeroName, abilityInfo.heroAbility.AbilityName);
				// Repeating the previous call's ability triggers a reroll with chance
				// randomRepeatAbilityChance. The reroll draws from all candidates and can land on
				// the same ability again.
				if (abilityInfo.heroAbility.AbilityName == _prevAbilityName)
				{
					message += "This is repeated ability.\n";
					double repeat = _random.NextDouble();
					if (repeat <= _parameters.parameters.randomRepeatAbilityChance)
					{
						message += string.Format("{0} <= {1}. Choose another ability.\n", repeat, _parameters.parameters.randomRepeatAbilityChance);
						abilityInfo = getAbility(heroesAbility);
						message += string.Format("Choose hero {0} whith ability {1}\n", abilityInfo.hero.HeroName, abilityInfo.heroAbility.AbilityName);
					}
					else
					{
						message += string.Format("{0} > {1}. Choose this ability\n", repeat, _parameters.parameters.randomRepeatAbilityChance);
					}
				}

				// Stored for the next call's repeat check.
				_prevAbilityName = abilityInfo.heroAbility.AbilityName;
			}

			if (abilityInfo != null)
			{
				_log.LogFormat(LogTag, message.ToString());
				return abilityInfo.hero;
			}

			message += "Cannot choose ability";
			_log.LogFormat(LogTag, message.ToString());
			return null;
		}

		private List<HeroAbilityInfo> getHeroesAbilities(GOHero[] heroes)
		{
			var result = new List<HeroAbilityInfo>();
			if (heroes == null || heroes.Length == 0)
			{
				return result;
			}

			for (int i = 0; i < heroes.Length; i++)
			{
				//	если герой заблокирован, то забиваем
				if (heroes[i].HeroBuffs.Stun)
				{
					continue;
				}

				//	выбираем способности героя
				var activeAbility = getHeroAbility(heroes[i], AbilityType.Active);

				result.Add(
					new HeroAbilityInfo
					{
						hero = heroes[i],
						heroAbility = activeAbility,
						abilityObj = _abilityFactory.getAbility(activeAbility.AbilityName)
					});
			}

			// Sorted by Rarity, highest first; List.Sort is not stable, so heroes of equal rarity
			// may swap places.
			result.Sort((heroAbility1, heroAbility2) =>
			{
				var rarityComparator = heroAbility2.hero.Rarity.CompareTo(heroAbility1.hero.Rarity);
				return rarityComparator;
			});

			return result;
		}

		/// <summary>
		/// Returns null for an empty list, the single entry for a list of one, and a uniformly
		/// random entry otherwise.
		/// </summary>
		private HeroAbilityInfo getAbility(List<HeroAbilityInfo> heroesAbility)
		{
			HeroAbilityInfo info = null;
			if (heroesAbility.Count == 1)
			{
				info = heroesAbility[0];
			}
			if (heroesAbility.Count > 1)
			{
				info = heroesAbility[_random.Next(heroesAbility.Count)];
			}

			return info;
		}

		#endregion


		/// <summary>
		/// Returns the hero's first ability of the requested type, falls back to its first Attack
		/// ability, and returns null if it has neither.
		/// </summary>
		public GOHeroAbility getHeroAbility(GOHero hero, AbilityType abilityType)
		{
			var heroAbility = hero.HeroAbilities.Find(
			heroAbility => { return heroAbility.AbilityType == abilityType; });

			// For any reason AI can't find heroAbility, add attack ability
			if (heroAbility == null)
			{
				heroAbility = hero.HeroAbilities.Find(
					heroAbility => { return heroAbility.AbilityType == AbilityType.Attack; });
			}

			return heroAbility;
		}

		public void setAttackProbability(float newValue)
		{
			// The input is a percentage: 70 becomes 0.7.
			_attackProbability = newValue / 100.0f;
			_log.LogFormat(LogTag, "Attack probability: {0}", newValue);
		}

		/// <summary>
		/// Returns -1 for a normal attack, otherwise a random tactic index from 0 to tacticsCount -
		/// 1. A tactic is chosen when the roll is at most 0.75.
		/// </summary>
		public int getTactic(int tacticsCount, bool isPlayer)
		{
			double prob = _random.NextDouble();
			bool isTactics = prob <= 0.75f;
			if (isTactics)
			{
				_log.LogFormat(LogTag, "Choose tactic ({0} <= {1})", prob, 0.75f);
			}
			else
			{
				_log.LogFormat(LogTag, "Choose normal attack ({0} > {1})", prob, 0.75f);
			}

			return isTactics ? _random.Next(tacticsCount) : -1;
		}
	}
}
