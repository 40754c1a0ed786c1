/*
 * Rates a battle's difficulty from the weights of the two sides. Heroes are split by side, and
 * each side's weight is scaled by faction hatred toward the other. The player's scaled weight
 * divided by the opponent's raw weight maps to a battle difficulty. The same ratio plus a small
 * random offset maps to a separate environment difficulty.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.GameObjects;
using UnityEngine;

namespace Game.Battle {
	public struct BattleDifficultyResult {
		public readonly BattleDifficulty battleDifficulty;
		public readonly BattleDifficulty environmentDifficulty;
		public readonly double weightRatio;
		public readonly double playerWeight;

		public BattleDifficultyResult (BattleDifficulty battleDifficulty, double weightRatio, double playerWeight, BattleDifficulty environmentDifficulty) {
			this.weightRatio = weightRatio;
			this.playerWeight = playerWeight;
			this.battleDifficulty = battleDifficulty;
			this.environmentDifficulty = environmentDifficulty;
		}
	}

	public static class BattleUtility{
		public static BattleDifficultyResult getBattleDifficulty (IList<GOHero> allHeroes) {
			BattleWeights weigths = calculateWeights (allHeroes);
			double playerWeight = weigths.player.hatew;
			// A zero opponent weight gives infinity or NaN here instead of an exception; the
			// battle rating then falls back to Normal via hasOpponent.
			double ratio = playerWeight / weigths.opponent.basew;

			// The offset runs from -0.20 to 0.19, because Next excludes its upper bound. Example:
			// ratio 0.85 rates Normal, but with an offset of -0.1 the environment ratio is 0.75,
			// which rates Hard.
			double rEnv = (new System.Random (DateTime.Now.Millisecond)).Next (-20, 20) / 100d;
			BattleDifficulty battleDifficulty = getBattleDifficulty (ratio, weigths.opponent.basew > float.Epsilon);
			BattleDifficulty environmentDifficulty = getEnvironmentDifficulty (ratio + rEnv);

			ILog log = TheGame.ioc.getClass<ILog> ();
			if (log != null) {
				log.LogFormat ("BattleDifficulty",
					"Party weights: player {0}, opponent {1}, original ratio {2}, rEnv {3}, battle difficulty {4}, environment difficulty {5}",
					weigths.player.hatew, weigths.opponent.basew, ratio, rEnv, battleDifficulty, environmentDifficulty);
			}

			return new BattleDifficultyResult (battleDifficulty, ratio, playerWeight, environmentDifficulty);
		}

		static BattleDifficulty getBattleDifficulty (double ratio, bool hasOpponent) {
			if (!hasOpponent) {
				return BattleDifficulty.Normal;
			}

			if (ratio <= .8d) {
				return BattleDifficulty.Hard;
			} else if (Common.Utils.InRange (ratio, 0.8d, 1.3d)) {
				return BattleDifficulty.Normal;
			}

			return BattleDifficulty.Easy;
		}

		static BattleDifficulty getEnvironmentDifficulty (double ratio) {
			if (ratio <= 0.9d) {
				return BattleDifficulty.Hard;
			} else if (Common.Utils.InRange (ratio, 0.9, 1.5)) {
				return BattleDifficulty.Normal;
			}

			return BattleDifficulty.Easy;
		}

		public static BattleWeights calculateWeights (IList<GOHero> allHeroes) {
			List<GOHero> playerHeroes = new List<GOHero> ();
			List<GOHero> opponentHeroes = new List<GOHero> ();
			for (int i = 0; i < allHeroes.Count; i++) {
				GOHero hero = allHeroes [i];
				// Any hero not on the player side is counted as an opponent.
				if (hero.Side == HeroSide.Player) {
					playerHeroes.Add (hero);
				} else {
					opponentHeroes.Add (hero);
				}
			}

			Weight playerWeight = calculateHateWeights (playerHeroes, opponentHeroes);
			Weight opponentWeight = calculateHateWeights (opponentHeroes, playerHeroes);

			return new BattleWeights (playerWeight, opponentWeight);
		}

		/// <summary>
		/// Returns the first ability of that type, or null if none matches.
		/// </summary>
		public static GOHeroAbility getAbility (this GOHero hero, AbilityType abilityType) {
            return hero.HeroAbilities.Find(delegate (GOHeroAbility heroAbility) {
                return heroAbility.AbilityType == abilityType;
            });
		}

		public struct BattleWeights {
			public Weight player;
			public Weight opponent;

			public BattleWeights (Weight player, Weight opponent) {
				this.player = player;
				this.opponent = opponent;
			}
		}

		public struct Weight {
			public double basew;
			public double hatew;
		}

		/// <summary>
		/// With no enemies, both weights are the plain sum of hero weights. Otherwise heroes
		/// without abilities are skipped. Each other hero adds its weight to basew, and adds its
		/// weight times (1 + damage_coef) raised to (enemies it hates - enemies hating it) / enemy
		/// count to hatew. Example: weight 100, damage_coef 0.5, two enemies both of its hated
		/// faction and neither hating it gives exponent 1, adding 150; hating neither and being
		/// hated by both adds about 66.7.
		/// </summary>
		private static Weight calculateHateWeights (IList<GOHero> selfHeroes, IList<GOHero> enemyHeroes) {
			double basew = 0d;
			double hatew = 0d;

			int enemiesCount = enemyHeroes.Count;
			if (enemiesCount == 0) {
				for (int i = 0; i < selfHeroes.Count; i++) {
					basew += selfHeroes [i].Weight;
				}
				hatew = basew;
			} else {
				for (int i = 0; i < selfHeroes.Count; i++) {
					var hero = selfHeroes [i];
					if (hero.HeroAbilities.Count == 0) {
						continue;
					}

					basew += hero.Weight;
					float hateSum = 0f;
					var heroAbilities = getAbility (hero, AbilityType.Faction);
					for (int j = 0; j < enemiesCount; j++) {
						if (heroAbilities != null && heroAbilities.target_faction == enemyHeroes [j].Faction) {
							hateSum++;
						}
					}

					float hatedSum = 0f;
					for (int j = 0; j < enemiesCount; j++) {
						var enemyAbility = enemyHeroes [j].HeroAbilities.Count > 0 ? getAbility (enemyHeroes [j], AbilityType.Faction) : null;
						if (enemyAbility != null &&
							enemyAbility.target_faction == hero.Faction) {
							hatedSum++;
						}
					}
					// Without a faction ability the base is 1, so the hero's hate weight equals
					// its plain weight.
					float damageCoef = heroAbilities != null ? heroAbilities.damage_coef : 0f;
					hatew += hero.Weight * Mathf.Pow (1f + damageCoef, (hateSum - hatedSum) / enemiesCount);
				}
			}

			return new Weight { basew = basew, hatew = hatew };
		}
	}
}
